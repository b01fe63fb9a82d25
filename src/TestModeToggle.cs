/*
 * A toggle bound to TankUpgradeProgress.testMode: Start shows the flag's value and changes write
 * it back, while in play mode Awake destroys the toggle's object.
 */
using Game.TankComponents.Progression;
using UnityEngine;
using UnityEngine.UI;

public class TestModeToggle : Toggle
{
    protected override void Awake()
    {
        base.Awake();

        // Skips the destroy when the application is not playing, so the object stays in the scene
        // while editing.
        if ( Application.isPlaying == false)
        {
            return;
        }

        // destroy, due to testing purposes
        Destroy( gameObject);

        // register event
        onValueChanged.AddListener( OnToggleChanged);
    }

    protected override void Start()
    {
        // initialize to current mode
        isOn = TankUpgradeProgress.testMode;
    }
    
    protected void OnToggleChanged( bool value)
    {
        TankUpgradeProgress.testMode = value;
    }
}
