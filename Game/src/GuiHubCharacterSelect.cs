/*
 * Fills a hub character card with the character's level, portraits, background and card progress
 * toward the next upgrade, and opens the team manager for its slot when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuiHubCharacterSelect : MonoBehaviour
{
    /// <summary>
    /// The slot number passed to the team manager.
    /// </summary>
    [HideInInspector]
    public int index;
    [HideInInspector]
    public PlayerCharacter info;
    public Text characterName;
    public Text level;
    public Image icon;
    public Image iconFull;
    public Image background;
    public Text cardsCount;
    public Image cardsBar;

    /// <summary>
    /// A null character resets the card to placeholders and hides it. Every other field is optional
    /// and is updated only when assigned.
    /// </summary>
    public virtual void SetCharacter(PlayerCharacter newInfo)
    {
        info = newInfo;
        if (info == null)
        {
            if (characterName != null)
            {
                characterName.text = "EMPTY";
            }
            if (level != null)
            {
                level.text = "0";
            }
            if (icon != null)
            {
                icon.sprite = null;
            }
            if (cardsCount != null)
            {
                cardsCount.text = "0/0";
            }
            if (cardsBar != null)
            {
                cardsBar.fillAmount = 0;
            }
            gameObject.SetActive(false);
            return;
        }

        Character data = GameManager.Instance.data.GetCharacter(info.characterId);
        CharacterViewPackage content = GameManager.Instance.content.GetCharacterPackage(info.characterId);

        if (level != null)
        {
            level.text = info.level.ToString();
        }
        if (icon != null)
        {
            icon.sprite = content.iconFaceEnable;
        }
        if(iconFull != null)
        {
            iconFull.sprite = content.iconFullEnable;
        }
        if (background != null)
        {
            background.color = content.backgroundColor;
        }
        if (characterName != null)
        {
            characterName.text = data.name;
        }
        // A level at or past the number of upgrades counts as maximum: the bar is full and the
        // label shows "Max.".
        if (info.level >= data.upgrades.Count)
        {
            //Max level, get cards
            if (cardsCount != null)
            {
                cardsCount.text = string.Format("{0}", "Max.");
            }
            if (cardsBar != null)
            {
                cardsBar.fillAmount = 1;
            }
        }
        else
        {
            // The cost comes from the upgrade at the current level; 12 cards of 20 shows "12/20"
            // and fills 0.6. "n0" adds group separators to large counts.
            float cardValue = data.upgrades[info.level].cardCost;
            float cardCount = info.cardsCount;
            if (cardsCount != null)
            {
                cardsCount.text = string.Format("{0}/{1}", cardCount.ToString("n0"), cardValue.ToString("n0"));
            }
            if (cardsBar != null)
            {
                cardsBar.fillAmount = cardCount / cardValue;
            }
        }

        gameObject.SetActive(true);
    }

    public void ButtonOpenCharacterList()
    {
        GuiHubManager.Instance.OpenTeamManager(index);
    }
}
