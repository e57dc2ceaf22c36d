/*
 * Forwards mouse enter, exit and click on this collider as codes 0, 2 and 3 to the target object.
 * The target is this object or the nearest of up to nineteen ancestors whose name contains
 * targetName, and it receives the message named in function. Hovering sends nothing.
 */
using UnityEngine;

public class HexagoTableCollider : MonoBehaviour
{
    GameObject target;

    string function = "SetAction";
    string targetName = "Hexagon";

    void Start()
    {
        target = GetTarget();
    }

    void OnMouseEnter()
    {
        SendInputMessage(0);          
    }

    void OnMouseOver()
    {
    }

    void OnMouseExit()
    {
        SendInputMessage(2);
    }

    void OnMouseUpAsButton()
    {
        SendInputMessage(3);
    }

    public void SendInputMessage(int msg)
    {
        // The target is resolved once in Start, so if no object matched, every later event is
        // dropped here.
        if(target == null)
        {
            return;
        }

        target.SendMessage(function, msg, SendMessageOptions.DontRequireReceiver);
    }

    GameObject GetTarget()
    {
        GameObject t = this.gameObject;

        for(int i = 0; i < 20; i++)
        {
            if(t.name.Contains(targetName))
            {
                return t;
            }
            t = t.transform.parent.gameObject;
        }

        return null;
    }
}
