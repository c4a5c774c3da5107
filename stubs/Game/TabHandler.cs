// Stand-in for the game's TabHandler: a row of tab buttons, each showing its page; the open tab's button is not
// interactable.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabHandler : MonoBehaviour
{
    [Serializable]
    public class Tab
    {
        public Button m_button;
        internal GameObject m_page;
    }

    public List<Tab> m_tabs = new List<Tab>();

    void Awake()
    {
        foreach (Tab tab in m_tabs)
        {
            Tab t = tab;
            t.m_button.onClick.AddListener(() => SetActiveTab(m_tabs.IndexOf(t)));
        }
        SetActiveTab(0);
    }

    internal void SetActiveTab(int index)
    {
        for (int i = 0; i < m_tabs.Count; i++)
        {
            m_tabs[i].m_button.interactable = i != index;
            if (m_tabs[i].m_page != null) m_tabs[i].m_page.SetActive(i == index);
        }
    }
}
