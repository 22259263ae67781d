/*
 * Wraps the Steam client. The component starts Steam on enable and shuts it down on disable, while
 * the static helpers read player info, set rich presence, and read or write cloud files. Each
 * helper checks IsInitialized or IsOnline first. If Steam failed to start, they do nothing or
 * return fallbacks: the name "Player", a default SteamId, false, or empty contents.
 */
using System;
using UnityEngine;
using System.Text;
using Steamworks;
using Steamworks.Data;

namespace Falcon
{
    public class SteamStuff : MonoBehaviour
    {
        /// <summary>
        /// Holds the last name read from Steam, so after one successful read it keeps returning
        /// that name even if Steam later becomes invalid.
        /// </summary>
        private static string playerName = "Player";

        private static uint AppId = 0;

        public static bool IsInitialized
        {
            get
            {
                return SteamClient.IsValid;
            }
        }
        
        public static bool IsOnline
        {
            get
            {
                return SteamClient.IsValid && SteamClient.IsLoggedOn;
            }
        }

        private void OnEnable() 
        {
            try
            {
                // A failed Init is only logged; SteamClient then stays invalid and the static
                // members fall back to their offline behaviour.
                SteamClient.Init(AppId);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        private void OnDisable()
        {
            SteamClient.Shutdown();
        }
        
        public static void SetStatusText(string status)
        {
            // Rich presence is sent only when the client is valid and logged on; calls made while
            // offline are dropped, not queued.
            if (IsOnline)
            {
                SteamFriends.SetRichPresence("steam_display", status);
            }
        }
        
        public static void SetStatusText(string key, string status)
        {
            if (IsOnline)
            {
                SteamFriends.SetRichPresence(key, status);
            }
        }
        
        public static void ClearStatusText()
        {
            if (IsOnline)
            {
                SteamFriends.ClearRichPresence();
            }
        }
        
        public static string GetPlayerName()
        {
            if (IsInitialized)
            {
                playerName = SteamClient.Name;
            }
            return playerName;
        }
        
        public static SteamId GetPlayerID()
        {
            if (IsInitialized)
            {
                return SteamClient.SteamId;
            }
            else
            {   // Avoid null and cheaters
                Debug.LogError("Could not get Steam AppID. Steam must be initialized!");
                // A default-constructed SteamId is returned instead, so callers must not treat it
                // as a real player ID.
                return new SteamId();
            }
        }

        #region Cloud Saving (deprecated for use! Will likely be removed later.)
        // https://partner.steamgames.com/doc/features/cloud#devguide

        public static void SaveFileToCloud(string filePath, string file)
        {   // Do nothing if Steam isn't initialized
            if (!IsInitialized) return;

            try
            {   
                // Text is stored as UTF-16 bytes via Encoding.Unicode, and GetFileFromCloud
                // decodes with the same encoding, so both sides must keep matching.
                Debug.Log("Saving \"" + filePath + "\" to Steam Cloud...");

                // Convert string to byte[]
                byte[] data = Encoding.Unicode.GetBytes(file);

                // Save the file to the Steam Cloud
                SteamRemoteStorage.FileWrite(filePath, data);

                Debug.Log("Finished!");
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to save to Steam Cloud!");
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Returns false with empty contents when Steam is not initialized, when the file is
        /// absent, or when reading throws; true means contents holds the decoded text.
        /// </summary>
        public static bool GetFileFromCloud(string filePath, out string contents)
        {   // Do nothing if Steam isn't initialized
            if (!IsInitialized)
            {
                contents = "";
                return false;
            }

            try
            {
                if (SteamRemoteStorage.FileExists(filePath))
                {
                    Debug.Log("Getting \"" + filePath + "\" from Steam Cloud...");

                    // Get the byte[]
                    byte[] data = SteamRemoteStorage.FileRead(filePath);

                    // Convert to text
                    contents = Encoding.Unicode.GetString(data);

                    Debug.Log("Finished!");

                    return true;
                }
                else
                {
                    contents = "";
                    return false;
                }
            }
            catch(Exception e)
            {
                Debug.LogError("Failed to get file from Steam Cloud!");
                Debug.LogError(e);

                contents = "";
                return false;
            }
        }

        #endregion Cloud Saving
    }
}
