/*
 * Keeps one Discord SDK connection in a static field. It is created when a component is enabled,
 * pumped each frame in Update, and disposed on disable or when callbacks throw. While the
 * connection is null, SetActivity returns early, so presence updates are silently skipped.
 */
using System;
using UnityEngine;
using Discord;

namespace Falcon
{
    public class DiscordStuff : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances, so disabling any one instance disposes it for the others.
        /// </summary>
        private static Discord.Discord discord = null;

        private void OnEnable()
        {
            StartDiscord();
        }

        private void Update()
        {
            try
            {   // Run callbacks
                if (discord != null) discord.RunCallbacks();
            }
            catch (Discord.ResultException) // Discord is closed
            {
                ShutdownDiscord();
            }
        }

        private void OnDisable()
        {
            ShutdownDiscord();
        }

        /// <summary>
        /// If construction throws, the field is left unchanged, which is null after a shutdown, and
        /// every other member then treats Discord as absent.
        /// </summary>
        private void StartDiscord()
        {
            try
            {   
                // Create new discord object
                discord = new Discord.Discord(0L, (ulong)Discord.CreateFlags.NoRequireDiscord);
            }
            catch (Exception)
            {
                // Discord is most likely not open.
            }
        }

        private void ShutdownDiscord()
        {
            if (discord != null) discord.Dispose();
            discord = null;
        }

        /// <summary>
        /// The start timestamp is taken on each call, so the elapsed time Discord shows restarts
        /// whenever the activity changes.
        /// </summary>
        public static void SetActivity(string state, string details)
        {
            if (discord == null) return;

            var activityManager = discord.GetActivityManager();

            var activity = new Activity
            {
                State = state,
                Details = details,
                Assets =
                {
                    LargeImage = "tiny_combat_arena",
                    LargeText = "Tiny!"
                },
                Type = Discord.ActivityType.Playing,
                Timestamps =
                {
                    Start = DateTimeOffset.Now.ToUnixTimeSeconds()
                }
            };

            // The update completes asynchronously; its result arrives through this callback, which
            // runs during RunCallbacks in Update.
            activityManager.UpdateActivity(activity, (result) =>
            {
                if (result != Result.Ok)
                    Debug.LogWarning($"Could not set Discord activity!\n{result.ToString()}");
            });
        }
    }
}
