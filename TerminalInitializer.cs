/*
 * Before the first scene loads, creates one terminal UI object from the TerminalUI resource, and
 * destroys it when the application quits.
 */
using UnityEngine;

public static class TerminalInitializer
{
    private static GameObject TerminalUIObject;
    
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void SetupSceneHook()
    {
        Application.quitting += Dispose;
        
        TerminalUIObject = Object.Instantiate(Resources.Load<GameObject>("TerminalUI"));
        // Keeps the instance alive across scene loads until Dispose runs.
        Object.DontDestroyOnLoad(TerminalUIObject);
    }

    private static void Dispose()
    {
        Application.quitting -= Dispose;
        Object.Destroy(TerminalUIObject);
    }   
}
