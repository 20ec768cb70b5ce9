using UnityEngine;
using ProceduralDungeonToolkit.Prefabs.LowPolyKit.Scripts;
using ProceduralDungeonToolkit.Scripts;
using ProceduralDungeonToolkit.Multiplayer;

/// <summary>
/// Network-synced lamp that burns oil while lit and shows interaction prompts to the player in
/// range.
/// </summary>
public class InteractiveLamp : MonoBehaviour, INetworkObject // IObject implementing INetworkObject
{
    public GameObject playerObj;
    public TriggerManager trigger;              // Abstract trigger object. Switch. Locked/Unlocked.
    private InteractiveObject iobject;          // Convention dictates first letter as the indicator that it implements IObject
    private bool lastTriggered;                 // Trigger condition tracker
    //lamp specific
    public bool toggled = true;                  // if the lamp is toggled, or off
    public ParticleSystem particles;
    private ParticleSystem.EmissionModule em;
    public Light lightSourceA;
    public Light lightSourceB;
    public byte oilCount;
    public float oilTimer;

    /// <summary>
    /// Caches the emission module and fills in the shared InteractiveObject so triggers and network
    /// typing work; requires that component on this object.
    /// </summary>
    private void Awake()
    {
        em = particles.emission;
        //acquire all child components for this. guarantee this works.
        iobject = GetComponent<InteractiveObject>();
        iobject.triggerA = trigger;
        iobject.obj = transform;
        iobject.NetworkType = (int)InteractiveObjectType.LAMP;
    }

    // Checks if the triggerA of this lamp is triggered every frame.
    // If it is and it wasn't last frame, add it to the player's interactible list.
    // If it isnt but it was last frame, remove it from the player's interactible list.
    private void Update()
    {
        // Each branch shows its prompt only on the frame the trigger becomes active and clears it
        // on the frame it ends, so the prompt is set once per enter or exit.
        if(!toggled)
        {
            // An empty, unlit lamp offers refuelling instead of switching on.
            if (oilCount == 0)
            {
                if (iobject.triggerA.IsTriggered && !lastTriggered)
                {
                    playerObj.GetComponent<PlayerActionManager>().currentLamp = this;
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Use Oil Bottle", iobject.NetworkType);

                    lastTriggered = true;
                }

                if (!iobject.triggerA.IsTriggered && lastTriggered)
                {
                    playerObj.GetComponent<PlayerActionManager>().currentLamp = null;
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);
                    
                    lastTriggered = false;
                }
            }
            else
            {
                if (iobject.triggerA.IsTriggered && !lastTriggered)
                {
                    playerObj.GetComponent<PlayerActionManager>().currentLamp = this;
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Turn On Lamp", iobject.NetworkType);

                    lastTriggered = true;
                }

                if (!iobject.triggerA.IsTriggered && lastTriggered)
                {
                    playerObj.GetComponent<PlayerActionManager>().currentLamp = null;
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);

                    lastTriggered = false;
                }
            }
              
        }
        else
        {
            // Burns one unit of oil every two seconds, so a full 100 units lasts about 200
            // seconds.
            oilTimer += Time.deltaTime;
            if(oilTimer > 2.0f)
            {
                oilTimer = 0.0f;
                oilCount--;
                // Running dry switches the lamp off, which also refreshes the prompt.
                if(oilCount == 0)
                {
                    ToggleLamp();
                }
            }


            if (iobject.triggerA.IsTriggered && !lastTriggered)
            {
                playerObj.GetComponent<PlayerActionManager>().currentLamp = this;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Turn Off Lamp", iobject.NetworkType);

                lastTriggered = true;
            }

            if (!iobject.triggerA.IsTriggered && lastTriggered)
            {
                playerObj.GetComponent<PlayerActionManager>().currentLamp = null;
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);

                lastTriggered = false;
            }

        }


    }

    // Updates the prompt text based on current state + available resources
    public void UpdatePrompt()
    {
        // Called after a state change so the prompt matches new state while the player is still in
        // range.
        if(iobject.triggerA.IsTriggered)
        {
            // if lamp isnt toggled
            if (!toggled)
            {
                // if not enough oil in reserves
                if (oilCount == 0)
                {
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Use Oil Bottle", iobject.NetworkType);
                }
                // if there is enough oil in reserves
                else
                {
                    playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Turn On Lamp", iobject.NetworkType);
                }
            }
            // if lamp is toggled
            else
            {
                playerObj.GetComponent<PlayerActionManager>().ChangePromptText("(F) - Turn Off Lamp", iobject.NetworkType);
            }
        }
        else
        {
            playerObj.GetComponent<PlayerActionManager>().ChangePromptText("", iobject.NetworkType);
        }
        
    }

    // Turns off and on the lamp. takes into consideration oil reserves and applies/removes them/updates the prompt display.
    public void ToggleLamp()
    {
        if(toggled == false)
        {
            // Refuelling consumes one oil tank from the player and lights the lamp in the same
            // action.
            if(oilCount == 0 && playerObj.GetComponent<PlayerInventory>().oiltanks > 0) // not enough oil in reserves
            {
                playerObj.GetComponent<PlayerInventory>().oiltanks--;
                
                em.enabled = true;
                lightSourceA.enabled = true;
                lightSourceB.enabled = true;
                toggled = true;

                // A refill always sets 100, discarding any remainder.
                oilCount = 100;

            }
            else if(oilCount > 0) // there is enough oil in reserves
            {
                em.enabled = true;
                lightSourceA.enabled = true;
                lightSourceB.enabled = true;
                toggled = true;
            }
            
        }
        else
        {
            em.enabled = false;
            lightSourceA.enabled = false;
            lightSourceB.enabled = false;
            toggled = false;
        }
        // Prompt refresh runs after every toggle attempt, including ones that changed nothing.
        UpdatePrompt();
    }

    // Retrieves the network state of this object
    public InteractiveObjectState GetNetworkState()
    {
        // Only on/off state and oil level are sent; the oil timer is not.
        return new InteractiveObjectState()
        {
            type = (int)InteractiveObjectType.LAMP,
            LAMP_TOGGLED = toggled,
            LAMP_OILCOUNT = oilCount,
        };
    }

    // Applies the network state of this object
    public void ApplyNetworkState(InteractiveObjectState state)
    {
        // Oil is written before toggling, so a lamp lit remotely lights with the remote count and
        // spends no local oil tank.
        oilCount = state.LAMP_OILCOUNT;

        // Toggles through ToggleLamp so lights and particles follow the remote state.
        if (state.LAMP_TOGGLED != toggled
            )
            ToggleLamp();
    }

    // returns the network ID
    public int GetNetworkID()
    {
        return iobject.NetworkID;
    }
}
