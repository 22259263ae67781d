/*
 * Switches a store between retracted and deployed fin models by toggling two child objects found
 * by name. The constructor finds both children and shows the retracted one. Deploy waits the
 * configured delay before swapping, while Retract swaps back at once. Without animation data,
 * every call returns early and nothing is searched.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Random = System.Random;

namespace Falcon.Stores
{
    public class DeployableFins
    {
        public Transform DeployedFins;
        public Transform RetractedFins;
        
        private bool hasAnimation;
        private float delay = 1f;
        
        public DeployableFins(FinDeployProperties data, Transform bombParent)
        {
            hasAnimation = data.HasAnimation;
            if (!hasAnimation) return;
            bool foundDeployed = false;
            bool foundRetracted = false;
            delay = data.Delay;
            // By default this includes only active objects, bombParent among them. The loop stops
            // once both names match. A name that is not found leaves its field null, and
            // ShowDeployModel skips null fields.
            Transform[] allChildren = bombParent.GetComponentsInChildren<Transform>();
            foreach (Transform child in allChildren)
            {
                if (child.name == data.Deployed)
                {
                    DeployedFins = child;
                    foundDeployed = true;
                    if (foundDeployed && foundRetracted)
                    {
                        break;
                    }
                }
                if (child.name == data.Retracted)
                {
                    RetractedFins = child;
                    foundRetracted = true;
                    if (foundDeployed && foundRetracted)
                    {
                        break;
                    }
                }
            }
            ShowDeployModel(false);
        }

        /// <summary>
        /// Callers cannot await this method. The swap happens Delay seconds after the call, for
        /// example 1.5 s later when Delay is 1.5.
        /// </summary>
        public async void Deploy()
        {
            if (!hasAnimation) return;
            await UniTask.Delay(TimeSpan.FromSeconds(delay));
            ShowDeployModel(true);
        }

        public void Retract()
        {
            if (!hasAnimation) return;
            ShowDeployModel(false);
        }

        private void ShowDeployModel(bool show)
        {
            if (DeployedFins != null) DeployedFins.gameObject.SetActive(show);
            if (RetractedFins != null) RetractedFins.gameObject.SetActive(!show);
        }
    }
}
