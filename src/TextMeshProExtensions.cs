using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;

public static class TextMeshProExtensions
{

    /// <summary>
    /// Holds at most one running reveal per text component.
    /// </summary>
    static Dictionary<TextMeshProUGUI, CancellationTokenSource> textToCancel = new();

    /// <summary>
    /// This method emulates the text sometimes "revealing" on the screen such as dialogue reveal in modern games
    /// </summary>
    /// <param name="milliseconds">How many milliseconds to wait between character reveals</param>
    /// <param name="padding">How much time should we wait after the main text is visible?</param>
    static public async UniTaskVoid RevealTextWithDelay(this TextMeshProUGUI proText, int milliseconds = 10, int padding = 0)
    {
        // A new reveal on the same text cancels the previous one.
        if (textToCancel.ContainsKey(proText))
        {
            textToCancel[proText].Cancel();
            textToCancel.Remove(proText);
        }

        var childCancel = new CancellationTokenSource();

        // The reveal stops on either a newer call or destruction of the text object.
        var superCancel = CancellationTokenSource.CreateLinkedTokenSource(childCancel.Token,

        proText.GetCancellationTokenOnDestroy());

        textToCancel.Add(proText, superCancel);

        DateTime lastUpdateTime = DateTime.Now;

        int visibleCount = 0;
        // padding is counted in characters: the reveal keeps ticking for that many extra
        // characters after the text is fully visible.
        while (visibleCount < proText.text.Length + padding)
        {
            var currentTime = DateTime.Now;
            var timeDifference = currentTime - lastUpdateTime;

            // milliseconds must be positive because it is a divisor. The count catches up after
            // slow frames: with 10 and 35 ms elapsed, 3 extra characters plus 1 are added.
            var charactersToAdd = timeDifference.Milliseconds / milliseconds;

            visibleCount += 1 + charactersToAdd;

            proText.maxVisibleCharacters = visibleCount;

            lastUpdateTime = DateTime.Now;
            await UniTask.Delay(milliseconds, false, PlayerLoopTiming.Update, superCancel.Token);

        }

    }
}
