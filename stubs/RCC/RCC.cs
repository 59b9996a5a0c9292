// Stand-in for the Realistic Car Controller asset (RCC_CarControllerV3, RCC_Settings, RCC_Camera, CurrentGears; global
// namespace): the car state the hot-fix reads and sets, without any driving physics.
using UnityEngine;

// The car asset's automatic-gear positions.
public enum CurrentGears
{
    N,
    R,
    P_Mode
}

public class RCC_CarControllerV3 : MonoBehaviour
{
    public float speed;
    public float EngineRpm;
    public Transform FrontLeftWheelTransform;
    public Transform FrontRightWheelTransform;
    public Transform RearLeftWheelTransform;
    public Transform RearRightWheelTransform;
    // The car's position on the previous frame (kept up to date by Update).
    public Vector3 LastPosition;
    // 1 driving forward, -1 reversing.
    public int direction = 1;
    public int currentGear;
    public CurrentGears autoGear = CurrentGears.N;
    public float handbrakeInput;
    public float idleSpeed;
    public Camera leftMirrorCamera;
    public Camera rightMirrorCamera;
    public Camera topCamera;
    public GameObject sign;
    public bool engineRunning;

    private bool _seen;
    private Vector3 _framePosition;

    private void Update()
    {
        var now = transform.position;
        LastPosition = _seen ? _framePosition : now;
        _framePosition = now;
        _seen = true;
    }

    public void StartEngine()
    {
        engineRunning = true;
    }

    public void KillEngine()
    {
        engineRunning = false;
    }
}

public class RCC_Settings
{
    private static RCC_Settings instance;

    public static RCC_Settings Instance => instance ?? (instance = new RCC_Settings());

    public bool useAutomaticGear = true;
}

public class RCC_Camera : MonoBehaviour
{
}
