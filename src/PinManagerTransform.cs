/*
 * Rotates this transform every frame to match the phone's orientation from accelerometer, compass
 * and gyroscope readings, and reports missing sensors in a message window. updateOrientation runs
 * from Update: it enables the sensors and records absent ones in a bit mask. It then builds a
 * gravity-and-north rotation from smoothed accelerometer and compass vectors, and either combines
 * it with the gyroscope attitude (mode 0) or eases toward it alone (mode 1). OnUpdateTransform
 * listeners run after each update. A static helper places a transform on a circle pointing toward
 * a geographic target, used to aim AR candidates at PinManager's selected pin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Компонент устанавливает положение карты соотвественно ориентированию телефона в пространстве
public class PinManagerTransform : MonoBehaviour
{

    // По умолчанию ниодна из ошибок не установлена
    private byte sensorErrors;

    /* Вычисляет таймаут определения валидности данных магнетометра. По истечению которого устанавливается 
     * дефект определения направления. */
    public float compasErrorMaxTime = 2.0f;

    // Время начала ошибочной ситуации когда магнетометр не показывает нужные данные
    private float compasErrorStartTime;

    /// <summary>
    /// Horizontal compass direction captured by initializeSensorsOffset.
    /// </summary>
    private Vector3 startHeading = Vector3.forward;

    public GameObject errorMessageWindow;
    public Text errorMessageText;

    /// <summary>
    /// Accumulated correction between the smoothed gyroscope rotation and the gravity/compass
    /// rotation, eased a little each frame in mode 0.
    /// </summary>
    private Quaternion gyroCompassDelta;

    public Text textDebug;

    [HideInInspector]
    public Vector3 antiGn = Vector3.up;

    /// <summary>
    /// Smoothed gravity direction in device space with the sensor z flipped; antiGn is its opposite
    /// and serves as the up vector.
    /// </summary>
    [HideInInspector]
    public Vector3 Gn = new Vector3(0, -1, 0);

    /// <summary>
    /// The compass vector with its component along Gn removed, then normalised.
    /// </summary>
    [HideInInspector]
    public Vector3 magneticField = Vector3.forward;

    /// <summary>
    /// Unless manualMode is set, updateOrientation overwrites mode every frame from gyroscope
    /// support (0 with a gyroscope, 1 without), so setMode only takes effect in manual mode.
    /// </summary>
    public bool manualMode = false;
    public int mode = 0;

    /// <summary>
    /// Each reduction r gives a blend factor of 1 - r toward the new reading: 0 takes the reading
    /// as is and 1 ignores it. Example: 0.09 moves 91% of the way each frame.
    /// </summary>
    [Range(0,1)]
    public float gyroNoiseReduction = 0.09f;

    [Range(0,1)]
    public float accelerometrNoiseReduction = 0.1f;

    [Range(0,1)]
    public float magneticNoiseReduction;

    [Range(0,1)]
    public float accmagRotationNoiseReduction = 0.8f;

    [Range(0,1)]
    public float gyroCompasDeltaNoiseReduction = 0.05f;

    /// <summary>
    /// At 1 the accumulated correction is kept; at 0 it is pulled fully back to identity every
    /// frame.
    /// </summary>
    [Range(0,1)]
    public float useGyroCompassDelta = 1f;

    /// <summary>
    /// Previous smoothed gyroscope rotation, the start point for the next frame's slerp in mode 0.
    /// </summary>
    private Quaternion lastGyroRotation = Quaternion.identity;

    /// <summary>
    /// Smoothed compass vector, stored with z flipped after each update.
    /// </summary>
    private Vector3 pureMagnetic = new Vector3(0, 0, 1);

    /// <summary>
    /// Time of the last OnEnable; fadeGroup fades in from it over four seconds.
    /// </summary>
    private float enabledTime;
    public UnityEvent OnUpdateTransform;

    public Transform arCandidates;

    // Мы видим дефект магнитомерта только спустя время таймаута. Это надо для того чтобы не 
    // показывать сообщение об ошибке сенсора глупым пользователям на некоторых телфонах
    // не определяющих положение телефона в первые мгновения при включении           
    // Смотрим еще тот факт что если данные с магнитомерта не появились спустя таймаут,
    // то только тогда показать ошибку			

    // Открытое окошко с ошибкой
    GameObject windowOpened;

    void Start ()
    {
    }

    void Update()
    {
        updateOrientation();
    }

    void OnEnable()
    {
        enabledTime = Time.time;
    }

    /// <summary>
    /// Leaves the view unrotated and fully opaque while disabled.
    /// </summary>
    void OnDisable()
    {
        transform.localRotation = Quaternion.identity;

        if (fadeGroup!=null)
        {
            fadeGroup.alpha = 1;
        }
    }

    /// <summary>
    /// Flattens the current compass direction onto the x/z plane by zeroing y and renormalising.
    /// Example: raw (0.6, 0.8, 0) becomes (1, 0, 0). A zero raw vector stays zero.
    /// </summary>
    public void initializeSensorsOffset()
    {
        startHeading = Input.compass.rawVector.normalized;
        startHeading.Scale(new Vector3(1, 0, 1));
        startHeading.Normalize();
    }

    /// <summary>
    /// Powers of two, so several flags can be combined in the byte mask.
    /// </summary>
    public enum SensorError
    {
        NONE = 0,
        ACCELEROMETER = 1,
        MAGNETOMETER = 2,
        GYROSCOPE = 4,
    }

    public CanvasGroup fadeGroup;

    public void setMode(int value)
    {
        mode = value;
    }

    /// <summary>
    /// Places arCandidates on a circle whose radius is this object's distance along z, pointing
    /// from the device location toward the selected pin. With no selection both positions are
    /// equal, and moveToARPosition falls back to straight ahead.
    /// </summary>
    public void moveCondidatesToArPosition()
    {
        PinAnimatorController pin = PinManager.instance.selectedPin;
        Vector2 pinPosition, selfPosition = new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude);
        if (pin != null)
        {
            pinPosition = new Vector2((float)pin.data.lng, (float)pin.data.lat);
        }
        else
        {
            pinPosition = selfPosition;
        }

        moveToARPosition(arCandidates, Mathf.Abs(transform.localPosition.z), pinPosition, selfPosition);
    }

    /// <summary>
    /// Maps the longitude/latitude difference onto x/z, normalises it, scales it by radius and
    /// turns the target to face outward from the origin. Example: delta (0.001, 0.001) with radius
    /// 10 gives about (7.07, 0, 7.07). A zero delta becomes forward.
    /// </summary>
    public static void moveToARPosition(Transform target, float radius, Vector2 geoPosition, Vector2 selfPosition)
    {
        Vector2 delta = geoPosition - selfPosition;
        Vector3 newPosition = new Vector3(delta.x, 0, delta.y);
        if (newPosition.Equals(Vector3.zero))
        {
            newPosition = Vector3.forward;
        }
        newPosition.Normalize();
        newPosition *= radius;
        target.localPosition = newPosition;
        target.forward = target.localPosition.normalized;
    }

    /// <summary>
    /// Keeps the z distance, which moveCondidatesToArPosition uses as the radius.
    /// </summary>
    public void reset()
    {
        transform.localRotation = Quaternion.identity;
        transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);
    }

    public void updateOrientation()
    {
        Screen.sleepTimeout = 0;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        byte sensorError = 0;

        if (SystemInfo.supportsGyroscope) // условия поддержки гировскопа если нет то это силено влияет на поведение объекта,
        {
            if (!manualMode)
            {
                mode = 0;
            }
            if (!Input.gyro.enabled)
            {
                Input.gyro.enabled = true;
            }
        }
        else
        {
            if (!manualMode)
            {
                mode = 1;
            }
            sensorError |= (byte)SensorError.GYROSCOPE;
        }

        if (!SystemInfo.supportsAccelerometer) // условия поддержки акселерометра нет то нет стабилизации ни по одной из осей
        {
            sensorError |= (byte)SensorError.ACCELEROMETER;
        }

        if (!Input.compass.enabled)
        {
            Input.compass.enabled = true; // компASS влияет только на движение вокруг вертикальной оси, стабилизирует горизонталь
        }

        // An exactly zero raw vector starts a timer, and the magnetometer is flagged only once it
        // has stayed zero for longer than compasErrorMaxTime; any non-zero reading resets the
        // timer.
        if (Input.compass.rawVector.Equals(Vector3.zero))
        {
            if (compasErrorStartTime == 0)
            {
                compasErrorStartTime = Time.time;
            }
            else
            {
                if (Time.time - compasErrorStartTime > compasErrorMaxTime)
                {
                    sensorError |= (byte)SensorError.MAGNETOMETER;
                }
            }
        }
        else
        {
            compasErrorStartTime = 0;
        }

        // The window and text are updated only when the mask changes, so a lasting fault does not
        // trigger them again; the window closes itself after 5 s.
        if (sensorError != sensorErrors)
        {
            sensorErrors = sensorError;
            if (sensorErrors>0)
            {
                if (errorMessageWindow!=null && !errorMessageWindow.activeSelf)
                {
                    errorMessageWindow.SetActive(true);
                    CancelInvoke("closeSensorWarning");
                    Invoke("closeSensorWarning", 5f);
                    windowOpened = errorMessageWindow;
                    errorMessageWindow = null;
                }
                
                if (errorMessageText!=null)
                {
                    errorMessageText.text = "Для нормальной работы дополненной реальности ваш телефон должен иметь на борту:";

                    if ((sensorErrors & (int)SensorError.GYROSCOPE) > 0)
                    {
                        errorMessageText.text += "\nГироскоп (отсутствует)";
                    }
                    if ((sensorErrors & (int)SensorError.ACCELEROMETER) > 0)
                    {
                        errorMessageText.text += "\nАкселерометр (отсутствует)";
                    }
                    if ((sensorErrors & (int)SensorError.MAGNETOMETER) > 0)
                    {
                        errorMessageText.text += "\nМагнетометр (отсутствует)";
                    }
                }
            }
        }

        Vector3 dir = Input.acceleration.normalized;
        dir.Scale(new Vector3(1, 1, -1)); //переворачиваем локально по оси Z значения сенсора 

        // Blends toward the new gravity reading, then renormalises.
        Gn = Vector3.Lerp(Gn, dir,1-accelerometrNoiseReduction).normalized ;
        antiGn = Gn * -1;
        
        // The last vector is kept z-flipped (below), so it is flipped back before it is blended with a new reading.
        pureMagnetic = Vector3.Lerp(Vector3.Scale(pureMagnetic, new Vector3(1, 1, -1)), Input.compass.rawVector.normalized,1-magneticNoiseReduction).normalized;

        // A zero result is replaced by Gn turned by -90° and a yaw growing by 15° per second, so
        // the cross products below get a non-zero input.
        if (pureMagnetic.Equals(Vector3.zero))
        {
            pureMagnetic = Quaternion.Euler(new Vector3(-90, 15 * Time.time, 0)) * Gn;
        }

        pureMagnetic.Scale(new Vector3(1, 1, -1));

        // (Gn × m) × Gn is the part of m perpendicular to gravity; it is zero if m is parallel to
        // Gn.
        magneticField = Vector3.Cross(Vector3.Cross(Gn, pureMagnetic).normalized, Gn).normalized;

        Quaternion GnStabilization = Quaternion.LookRotation(magneticField, antiGn);

        Quaternion gyroStabilization = Quaternion.Inverse(Input.gyro.attitude); // Gyroscope stabilization

        if (fadeGroup != null)
        {
            // Fade-in: alpha reaches 0.5 after 2 s and 1 after 4 s from enabling.
            fadeGroup.alpha = Mathf.Clamp01((Time.time - enabledTime)*0.25f);
        }

        switch (mode)
        {
            case 0:
                {
                    // Compose rotation from compass and gyroscope
                    Vector3 offsetComponented = (gyroStabilization * Quaternion.Euler(90,0,0)).eulerAngles;

                    // Quaternion rotation based on gyroscope
                    gyroStabilization = Quaternion.Euler(-offsetComponented.x, -offsetComponented.y, offsetComponented.z);
                    gyroStabilization=Quaternion.Slerp(lastGyroRotation, gyroStabilization,1 - gyroNoiseReduction);
                    lastGyroRotation = gyroStabilization;

                    // Quaternion rotation based on accumulation difference between gyroscope and compass directions
                    gyroCompassDelta = Quaternion.Slerp(gyroCompassDelta, GnStabilization * Quaternion.Inverse(gyroStabilization),1 - gyroCompasDeltaNoiseReduction);
                    gyroCompassDelta = Quaternion.Slerp(gyroCompassDelta, Quaternion.identity, 1 - useGyroCompassDelta);

                    transform.localRotation = gyroStabilization * gyroCompassDelta;
                    break;
                } // mode 0 - situation for most smarphones 

            case 1:
                {
                    // Without a gyroscope the rotation eases toward the accelerometer/compass
                    // rotation; at the default 0.8 it covers 20% of the remaining angle per frame.
                    transform.localRotation = Quaternion.Slerp(transform.localRotation, GnStabilization, 1 - accmagRotationNoiseReduction);
                    if (textDebug!=null)
                    {
                        textDebug.rectTransform.rotation = Quaternion.identity;
                    }
                    break;
                }// mode 1 some old smartphones (w/o gyroscope)
        }

        if (OnUpdateTransform!=null)
        {
            OnUpdateTransform.Invoke();
        }
    }

    /// <summary>
    /// Invoked 5 s after the window opens, or earlier by a caller. If the window has an Animator,
    /// it plays MessageHide instead of deactivating the window; otherwise the window is
    /// deactivated. Both window references are then cleared.
    /// </summary>
    public void closeSensorWarning()
    {
        CancelInvoke("closeSensorWarning");
        if (windowOpened!=null && windowOpened.activeSelf)
        {
            Animator animator = windowOpened.GetComponent<Animator>();
            if (animator!=null)
            {
                animator.Play("MessageHide");
            }
            else
            {
                windowOpened.SetActive(false);
            }
            windowOpened = null;
            errorMessageWindow = null;
        }
    }
}
