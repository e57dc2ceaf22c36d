/*
 * Keeps a health bar over a fighter on the screen and animates its fill toward new values. Every
 * frame the bar is placed at the screen point of the holder's position, with world and screen
 * offsets added. SetValue sets a target and starts a coroutine that moves the shown value toward
 * it, either at a fixed rate or by easing. When the bar reaches zero, it hides itself shortly
 * afterwards.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GUIGameplayLifeEffect : MonoBehaviour
{
    public Image lifeBar;

    public Vector3 worldOffset;
    public Vector3 rectOffset;

    [HideInInspector]
    public Transform holder;
    private RectTransform rect;

    [Header("Test")]
    public bool test;
    public float minValue;
    public float maxValue;
    [Header("Behaviour")]
    public float speed = 1;
    public bool linearSpeed = true;
    /// <summary>
    /// targetValue is where the fill is heading; realValor is the value shown now, before any test
    /// mapping.
    /// </summary>
    private float targetValue = 1;
    private float realValor;

    private void Awake()
    {
        SetBar();
    }

    /// <summary>
    /// Called again from outside after holder is set, because Awake runs before holder exists and
    /// placement is skipped while it is null.
    /// </summary>
    public void SetBar()
    {
        rect = GetComponent<RectTransform>();
        UpdateLocalization();
    }

    private void Update()
    {
        UpdateLocalization();
    }

    private void UpdateLocalization()
    {
        if (rect == null || holder == null)
            return;

        var pos = holder.transform.position + worldOffset;
        pos = Camera.main.WorldToScreenPoint(pos) + rectOffset;
        rect.position = pos;
    }

    /// <summary>
    /// A value of 30 with a total of 120 gives 0.25; any index other than -1 is used directly as
    /// the fraction. An inactive bar is set at once, because a coroutine cannot start on an
    /// inactive object.
    /// </summary>
    public void SetValue(int value, int total, float index = -1)
    {
        float valor = index == -1 ? (float)value / (float)total : index;
        
        targetValue = valor;
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(SmoothLife());
        }
        else
        {
            SetRealValor = valor;
        }
    }

    public void SetViewEffect(bool state)
    {
        gameObject.SetActive(state);
        if (state)
        {
            UpdateLocalization();
        }
    }

    /// <summary>
    /// Stops any animation and writes the target straight into the fill, without the test mapping.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        lifeBar.fillAmount = targetValue;
    }

    private IEnumerator SmoothLife()
    {
        float diff = 0;

        while (true)
        {
            if (linearSpeed)
            {
                // Moves speed units per second toward the target and stops once it passes the
                // target; the value is then snapped to the target exactly.
                diff = speed * Time.deltaTime;
                if (realValor > targetValue)
                {
                    SetRealValor = realValor - diff;
                    if (realValor < targetValue)
                        break;
                }
                else
                {
                    SetRealValor = realValor + diff;
                    if (realValor > targetValue)
                        break;
                }
            }
            else
            {
                // Eases part of the way each frame and stops once the eased value is within
                // 0.05 of the target.
                diff = Mathf.Lerp(realValor, targetValue, speed * Time.deltaTime);
                SetRealValor = diff;
                if (Mathf.Abs(targetValue - diff) < 0.05f)
                    break;
            }
            yield return new WaitForEndOfFrame();
        }

        SetRealValor = targetValue;

        // An empty bar stays visible for 0.1 seconds and is then hidden.
        if (realValor == 0)
        {
            yield return new WaitForSeconds(0.1f);
            SetViewEffect(false);
        }
    }

    private void SetBarValue(float v)
    {
        if (test)
        {
            // Maps 0..1 into minValue..maxValue; for example, with 0.2 and 0.8, a value of 0 fills
            // 0.2 and a value of 1 fills 0.8.
            lifeBar.fillAmount = (maxValue - minValue) * v + minValue;
        }
        else
        {
            lifeBar.fillAmount = v;
        }
    }

    /// <summary>
    /// Setting this property stores the value and redraws the bar in one step.
    /// </summary>
    private float SetRealValor
    {
        set
        {
            realValor = value;
            SetBarValue(realValor);
        }
    }
}
