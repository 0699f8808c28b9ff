/*
 * Pin for the user's own position. Every 3 seconds it reads the device location, turns a direction
 * marker toward the latest movement, and selects the nearest pin within manager.activatePinRadius.
 * Update re-projects and moves the pin when lat or lng changed, then records them in _lat/_lng.
 * That record lets the loop's updateDirection measure movement since the last applied position.
 * The pin follows map panning through the map's OnChangePosition event, added while enabled.
 */
using UnityEngine;
using System.Collections;

public class SelfPinTransform : PinTransform
{
    public SliderPowerController votepowerSlider;

    public RectTransform radiusRect;
    public RectTransform directionRect;
    public Vector2 minRadiusRectSize = new Vector2(80, 80);
    private double _lat;
    private double _lng;
    /// <summary>
    /// Set by each pass of the loop when some pin lies within the activation radius. Read through
    /// doesTheButtonEnabled.
    /// </summary>
    private bool _doesTheButtonEnabled = false;

    void Start()
    {
        OnEnable();
    }
    void OnEnable()
    {
        if (map == null)
        {
            map = OnlineMaps.instance;
        }
        if (map != null)
        {
            // Removed first, as Start calls OnEnable again; OnDisable removes it too.
            map.OnChangePosition -= drag;
            map.OnChangePosition += drag;
        }
        startUpdateSelfPosition();
    }
    void OnDisable()
    {
        if (map != null)
        {
            map.OnChangePosition -= drag;
        }
        stopUpdateSelfPosition();
    }

    public void startUpdateSelfPosition()
    {
        StopCoroutine("updateSelfPositionLoop");
        StartCoroutine("updateSelfPositionLoop");
    }
    public void stopUpdateSelfPosition()
    {
        StopCoroutine("updateSelfPositionLoop");
    }
    public IEnumerator updateSelfPositionLoop()
    {
        while (true)
        {
            if (map == null)
            {
                map = OnlineMaps.instance;
            }
            // Starting the location service is repeated on each pass until it reports Running.
            if (Input.location.isEnabledByUser)
            {
                if (Input.location.status != LocationServiceStatus.Running) {
                    Input.location.Start();
                }
                // lastData may be stale or zero until the service reports Running, so it is read only then.
                if (Input.location.status == LocationServiceStatus.Running) {
                    lng = Input.location.lastData.longitude;
                    lat = Input.location.lastData.latitude;
                }
            }
            updateDirection();
            _doesTheButtonEnabled = false;
            int selectedIndex = -1;
            float closestDistance = float.MaxValue;
            float distance = 0;
            
            // Picks the closest non-null pin whose distance is below activatePinRadius. Ties keep
            // the earlier index, and no pin in range leaves the index at −1, which clears the
            // selection.
            for(int indexPinDatas = 0; indexPinDatas < manager.pinDatas.Length; indexPinDatas++)
            {
                if(manager.pinDatas[indexPinDatas] == null)
                {
                    continue;
                }
                distance = OnlineMapsUtils.DistanceBetweenPoints(new Vector2((float)lng, (float)lat), new Vector2((float)manager.pinDatas[indexPinDatas].lng, (float)manager.pinDatas[indexPinDatas].lat)).magnitude;
                
                if(manager.activatePinRadius > distance && distance < closestDistance)
                {
                    closestDistance = distance;
                    selectedIndex = indexPinDatas;
                    _doesTheButtonEnabled = true;
                }
            }
            if (manager != null)
            {
                if (selectedIndex >= 0)
                {
                    manager.setSelectedPin(manager.pinDatas[selectedIndex].pin);
                }
                else
                {
                    manager.clearSelectedPin();
                }
            }
            if (votepowerSlider != null)
            {
                votepowerSlider.updateInteractableOfVoteButton();
            }
            yield return new WaitForSeconds(3);
        }
    }
    /// <summary>
    /// Sets the radius marker's size to the activation diameter in canvas units. For example,
    /// radius 1, map scale 1, canvas height 1000 and distanceMap 10 give 200. The size never goes
    /// below minRadiusRectSize.x.
    /// </summary>
    public void updateRadiusRect()
    {
        if(radiusRect == null)
        {
            return ;
        }
        if (map != null && manager != null)
        {
            float radius = 2 * manager.activatePinRadius * map.transform.localScale.x * manager.canvasRect.sizeDelta.y / (float)manager.zlData.distanceMap;
            radius = Mathf.Max(radius, minRadiusRectSize.x);
            radiusRect.sizeDelta = new Vector2(radius, radius);
        }
        else
        {
            radiusRect.sizeDelta = minRadiusRectSize;
        }
    }
    /// <summary>
    /// Turns the marker along the movement since the last applied position. atan2(dLat, dLng) in
    /// degrees minus 90 gives 0 for moving north and −90 for moving east. No movement leaves the
    /// rotation unchanged.
    /// </summary>
    public void updateDirection()
    {
        if(directionRect == null)
        {
            return ;
        }
        if(lat - _lat == 0 && lng - _lng == 0)
        {
            return ;
        }
        float angle = Mathf.Atan2((float)(lat - _lat), (float)(lng - _lng)) * 180 / Mathf.PI - 90;
        directionRect.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
    }
    void Update()
    {
        // Exact comparison, so any change in the reading re-projects the pin with the current map
        // zoom before drag places it.
        if (lat != _lat || lng != _lng)
        {
            Debug.Log("self updatePosition " + _lat + " -> " + lat);
            updatePosition(lng, lat, OnlineMaps.instance.zoom);
            drag();
            _lat = lat;
            _lng = lng;
        }
    }
	public bool doesTheButtonEnabled()
	{
		return _doesTheButtonEnabled;
	}
    
}
