using UnityEngine;

namespace BarebonesMOBA
{
    // The in-game GUI's controls; they drive the local player's shot script given by PlayerNetworkSetup.
    public class ControlsGUI : MonoBehaviour
    {
        public static ControlsGUI singleton;
        [HideInInspector] public ClickRenderLineScript skript;

        void Awake()
        {
            singleton = this;
        }

        public void SetReference(ClickRenderLineScript script)
        {
            skript = script;
        }
    }
}
