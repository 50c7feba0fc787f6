/*
 * Panel where the player writes a message for a join request to a clan that needs approval. Init
 * links it to the ClanInfoContentController and starts it hidden; Show and Hide switch the object
 * and its PanelManager registration together, each guarded by activeSelf so repeated calls don't
 * register or remove it twice. While active, Update clamps the text to the clan settings' limit
 * every frame, and OnSendPressed hands the text back to the controller.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Kitty.Utils;
using Kitty.Managers;

namespace Kitty.Social
{
    public class ClanJoinRequest : MonoBehaviour
    {
        public const string ASSET_ID = "RequestToJoinClanUI";

        [SerializeField]
        private TMP_InputFieldNGUI requestMessage;
        [SerializeField]
        private TextMeshPro characterLimitLabel;

        private ClanInfoContentController clanInfoController;

        public void Init(ClanInfoContentController clanInfoController)
        {
            this.clanInfoController = clanInfoController;

            gameObject.SetActive(false);
        }

        public void Dispose()
        {
            Hide();

            clanInfoController = null;
        }

        public void Show()
        {
            if(!gameObject.activeSelf)
            {
                gameObject.SetActive(true);               
                PanelManager.AddPanel(GetComponent<UIPanel>(), true);
            }

        }

        private void Update()
        {
            var charCount = 0;

            // Placeholder text counts as zero characters and is never sent.
            if (!requestMessage.IsDefaultText)
            {
                charCount = requestMessage.text.Length;
            }            

            // With a limit of 100, a 120 character message is cut to its first 100 characters and
            // the label is built from 100 and 100.
            if(charCount >= ClanDataManager.ClanSettings.JoinRequestCharacterLimit)
            {
                requestMessage.text = requestMessage.text.Substring(0, ClanDataManager.ClanSettings.JoinRequestCharacterLimit);
                charCount = ClanDataManager.ClanSettings.JoinRequestCharacterLimit;
            }

            characterLimitLabel.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>() {
                {"{NUMERATOR}", charCount.ToString()},
                {"{DENOMINATOR}", ClanDataManager.ClanSettings.JoinRequestCharacterLimit.ToString()}
            });
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                PanelManager.RemovePanel(GetComponent<UIPanel>());
                gameObject.SetActive(false);
            }
        }

        public void OnClosePressed()
        {
            Hide();
        }

        public void OnSendPressed()
        {
            // The panel does not hide itself on send.
            clanInfoController.SendJoinRequest(requestMessage.IsDefaultText ? string.Empty : requestMessage.text);
        }

    }
}
