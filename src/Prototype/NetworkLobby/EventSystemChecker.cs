/*
 * Makes sure the scene can take UI input. On Awake, if no EventSystem exists anywhere in the
 * scene, it creates one with a standalone input module.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Prototype.NetworkLobby
{
    public class EventSystemChecker : MonoBehaviour
    {
        private void Awake()
        {
            if (!FindObjectOfType<EventSystem>())
            {
                GameObject eventsys = new GameObject("EventSystem");
                eventsys.AddComponent<EventSystem>();
                StandaloneInputModule sim = eventsys.AddComponent<StandaloneInputModule>();
                sim.forceModuleActive = true; // seems to be the only way to make it work
            }
        }
    }
}
