using BackendPlatform.Server;
using System.Collections.Generic;
using Utilities.Networking;
#if UNITY_2018_2_OR_NEWER
using UnityEngine;
#endif

#if UNITY_2018_2_OR_NEWER

/// <summary>
/// Dev tool to check the state of objects, for things like detecting memory leaks
/// </summary>
public class ServerMemoryLogger : MonoBehaviour
{
    public float logInterval = 120;     // seconds

    protected float _nextLogTime = 0;
    protected Dictionary<System.Type, int>   _previousSampledTypes = null;

    // Start is called before the first frame update
    protected void Start()
    {
        // destroy this object in the client
        if ( NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
        {
            Destroy( gameObject);
        }
    }
    
    // Update is called once per frame
    protected void Update()
    {
        const string _eventName = "ServerMemoryEvent";
     
        if ( Time.time > _nextLogTime)
        {
            // reset the timer
            _nextLogTime = Time.time + logInterval;

            Object[]                    allObjects = Resources.FindObjectsOfTypeAll( typeof( Object));
            Dictionary<System.Type, int>   sampledTypes = new Dictionary<System.Type, int>();

            // count total object counts by type
            for ( int i = 0; i < allObjects.Length; i++)
            {
                System.Type    type = allObjects[i].GetType();

                if ( sampledTypes.ContainsKey( type))
                {
                    sampledTypes[ type]++;
                }
                else
                {
                    sampledTypes.Add( type, 1);
                }
            }

            // capture data
            Dictionary< string, object>  data = new Dictionary<string, object>()
            {
                {"Name", ServerSettingsData.ServerHostName },
                {"All", allObjects.Length }
            };

            // count new additions
            if ( _previousSampledTypes != null)
            {
                foreach ( KeyValuePair< System.Type, int> pair in sampledTypes)
                {
                    int     previousValue;

                    // if this is a new type
                    if ( _previousSampledTypes.TryGetValue( pair.Key, out previousValue) == false ||
                           previousValue < pair.Value)
                    {   // add deltas to collect
                        data.Add( pair.Key.ToString(), pair.Value - previousValue);
                    }
                }
            }

            // save off values
            _previousSampledTypes = sampledTypes;

            // print out data
            foreach ( KeyValuePair<string,object> pair in data)
            {
                Debug.Log( pair.Key + ": " + pair.Value);
            }

            // submit to the backend
            BackendServerAPI.WriteTitleEvent( _eventName, data);
        }
    }
}
#endif
