// Stand-in for Control Freak's CFInput: with no touch control on screen it hands on to
// UnityEngine.Input, as Control Freak does.
using UnityEngine;

public static class CFInput
{
    public static float GetAxis(string axisName) => Input.GetAxis(axisName);
    public static bool GetButton(string buttonName) => Input.GetButton(buttonName);
    public static bool GetKey(KeyCode key) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key) => Input.GetKeyDown(key);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
}
