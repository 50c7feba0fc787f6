// Stand-in for NGUI's UIPopupList: a drop-down's items and selected value; onChange runs when the value changes (no list opens).
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
    /// <summary>The list whose onChange delegates are running.</summary>
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set { Set(value, true); }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }

    public void Set(string value, bool notify = true)
    {
        if (mSelectedItem == value)
        {
            return;
        }
        mSelectedItem = value;
        if (notify)
        {
            UIPopupList before = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = before;
            }
        }
    }
}
