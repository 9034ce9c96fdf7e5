/*
 * A Unity MonoBehaviour whose Start and Update callbacks hold no code.
 */
using UnityEngine;

public class NetworkProtocol : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }
}
