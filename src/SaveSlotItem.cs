/*
 * Shows one save file as a list entry: Setup displays the name and binds both buttons to it, and
 * Filter hides the entry when it doesn't match.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class SaveSlotItem : MonoBehaviour
{
    public TMP_Text nameLabel;
    public Button mainButton;
    public Button deleteButton;

    private string _fileName;

    public void Setup(string fileName, Action<string> onClickAction, Action<string> onDeleteAction)
    {
        _fileName = fileName;
        nameLabel.text = fileName;

        // Clearing first keeps a reused entry from also firing callbacks for an earlier file.
        mainButton.onClick.RemoveAllListeners();
        mainButton.onClick.AddListener(() => {
            onClickAction(fileName);
        });
        
        deleteButton.onClick.RemoveAllListeners();
        deleteButton.onClick.AddListener(() => {
            onDeleteAction(fileName);
        });
    }

    public void Filter(string searchText)
    {
        // Empty text shows every entry; otherwise matching ignores case, so "ab" matches "AB12".
        bool matches = string.IsNullOrEmpty(searchText) || _fileName.ToLower().Contains(searchText.ToLower());
        gameObject.SetActive(matches);
    }
}
