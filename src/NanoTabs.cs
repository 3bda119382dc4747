/*
 * Manages a tab bar. Start puts a ClickRelay carrying each tab's index on both of its buttons.
 * TabClicked shows only that tab's content and selected button, stores selected, plays the tab
 * sound and runs the optional callback.
 */
using System;
using UnityEngine;

public class NanoTabs : MonoBehaviour {
    public Tab[] tabs;
	/// <summary>
	/// selected stays 0 until a tab is clicked, and ShowCurrentTabContent indexes tabs with it.
	/// </summary>
	public int selected { get; private set; } // Active tab

    private System.Action tabClickedCallback;
    
    
    void Start() {
        for (int i=0; i<tabs.Length; i++) {
            int index = i;
            Tab tab = tabs[i];
            tab.buttonNotSelected.AddComponent<ClickRelay>().Init(index, TabClicked);
            tab.buttonSelected.AddComponent<ClickRelay>().Init(index, TabClicked);
        }
    }
    
    public void TabClicked(int index) {
		for (int i=0; i<tabs.Length; i++) {
            Tab tab = tabs[i];
			tab.content.SetActive(i == index);
			tab.buttonSelected.SetActive(i == index);
			tab.buttonNotSelected.SetActive(i != index);
		}

        selected = index;
        NanoAudio nanoAudio = NanoMainLoop.instance.nanoAudio;
        nanoAudio.Play(nanoAudio.ui.tabSelected, NanoAudio.ChannelType.Ui, false);

        // Only one callback is kept; each SetTabClickedCallback call replaces the previous one.
        if (tabClickedCallback != null) {
            tabClickedCallback();
        }
    }

    public void ShowCurrentTabContent(bool show) {
        tabs[selected].content.SetActive(show);
    }

    public void SetTabClickedCallback(System.Action callback) {
        tabClickedCallback = callback;
    }

    [Serializable]
    public class Tab {
        public GameObject content;
		public GameObject buttonSelected;
		public GameObject buttonNotSelected;
    }
}
