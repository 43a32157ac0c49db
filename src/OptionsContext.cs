/*
 * Opens a fixed feedback page through Application.OpenURL when OnFeedbackClicked is called.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

public class OptionsContext : Context
{
    private const string FEEDBACK_ADDRESS = "https://feedback-link.example/game";

    public void OnFeedbackClicked()
    {
        Application.OpenURL(FEEDBACK_ADDRESS);
    }
}
