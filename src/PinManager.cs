/*
 * Places geolocated pins as UI elements over an OnlineMaps map, keeps them aligned with the map's
 * position and zoom, and asks WebProtocol for new geo points when the view has moved far enough.
 * Map events call updateDragAll and updateZoomAll to reposition every active PinTransform, then
 * hittestNewRequest decides whether to fetch. initPins rebuilds pin objects from server data and
 * keeps pinDatas, pins and pinTranforms parallel; cropPins parks off-screen pins in
 * inactivePinsContainer. A polling coroutine recrops while the map moves, and gotoArMode swaps it
 * for a loop that orders pins by depth. The selected pin drives the place label and routing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PinManager : MonoBehaviour {

    /// <summary>
    /// Assigned in Start, so other components can reach the manager through it only after Start has
    /// run; if several managers start, the last one wins.
    /// </summary>
    static public PinManager instance;

    public double magicConstant = 0.11619190126657486;
    
    public double scale = 2.5;
    public float radius = 720;
    /// <summary>
    /// Recomputed in OnEnable as canvas height divided by the map tileset height, e.g. 1920 / 1024
    /// = 1.875.
    /// </summary>
    public float mapUIScale = 1;

    public CustomSlider pinInfo;
    public Slider pinInfoDonald;
    public Slider pinInfoHillary;
    public Text pinInfoDonaldText;
    public Text pinInfoHillaryText;
    public Text pinInfoName;
    public Text pinInfoDescription;
    /// <summary>
    /// Route handed to routeController by routeToPlace; it is rebuilt there to hold only the
    /// selected pin.
    /// </summary>
    public RouteData pinRoute;

    public RouteController routeController;

    public OnlineMaps onlineMaps;
    public RectTransform canvasRect;
    public SelfPinTransform selfPin;

    /// <summary>
    /// After initPins, index i of pins holds the controller for pinDatas[i]; pinTranforms starts in
    /// the same order, but the sorting methods reorder it in place.
    /// </summary>
    public PinAnimatorController[] pins;
    public PinTransform[] pinTranforms;
    public PinAnimatorController selectedPin;

    public GameObject pinPrefab;

    public PinData[] pinDatas;

    /// <summary>
    /// Parent for pins whose anchored position falls outside the canvas; cropPins moves pins here
    /// and back.
    /// </summary>
    public RectTransform inactivePinsContainer;

    public Text placeName;

    /// <summary>
    /// Snapshot of the visible map width, filled by initZoomLatData: distanceInDegrees is the
    /// longitude span between the view corners and distanceMap the same span measured by
    /// OnlineMapsUtils at the stored latitude.
    /// </summary>
    [Serializable]
    public class ZoomLatData
    {
        public double lat;
        public double distanceMap;
        public double distanceInDegrees;
        public int zoom;
    }

    /// <summary>
    /// Lower zoom limit applied by the OnEnable zoom handler and copied to the tileset control;
    /// updateManyPinsLoop also holds off at this zoom while the map is still scaled below 0.95.
    /// </summary>
    [Range(3,20)]
    public int minZoom = 12;
    public float activatePinRadius = 0.05f;

    int lastRequestDistance;
    /// <summary>
    /// Map centre, as (lng, lat), at the last geo-points request.
    /// </summary>
    Vector2 lastRequestPosition = Vector2.zero;

    public ZoomLatData zlData;

    /// <summary>
    /// Set by immediateSocketUpdatePins to the last vote increase it found, the pin's new total and
    /// that pin; reset to zero and null at the start of each call.
    /// </summary>
    public int lastDeltaVibes = 0, lastTotalVibes = 0;
    public PinAnimatorController lastShakedPin = null;

    /// <summary>
    /// Raised only when hittestNewRequest actually sends a geo-points request.
    /// </summary>
    public UnityEvent OnHittestRequest;

    // The map handlers added on enable, kept so that OnDisable can remove them.
    Action onChangePosition, onChangeZoom, onSmoothZoomProcess;

    /// <summary>
    /// These handlers are anonymous and not stored, so they stay attached to the map; they run
    /// alongside the ones OnEnable adds, with a zoom floor of 11 here against minZoom there.
    /// </summary>
    void Start()
    {
        instance = this;
        onlineMaps.OnChangePosition += () => {
            updateDragAll();
            hittestNewRequest(false);
        };

        onlineMaps.OnChangeZoom += () =>
        {
            if (onlineMaps.zoom < 11)
            {
                onlineMaps.zoom = 11;
            }
            updateZoomAll();
            updateDragAll();
            hittestNewRequest(true);
        };
    }

    /// <summary>
    /// Measures the visible width from the longitudes of the bottom-right and top-left corners,
    /// plus the distance between those longitudes along the given latitude. Example: corners at
    /// 37.70 and 37.50 give distanceInDegrees 0.20. The corner latitudes are discarded; the caller
    /// passes the map centre latitude. An existing zlData is updated in place rather than replaced.
    /// </summary>
    public void initZoomLatData(double lat)
    {
        double x1, x2, y;
        OnlineMaps.instance.GetBottomRightPosition(out x1, out y);
        OnlineMaps.instance.GetTopLeftPosition(out x2, out y);
        double dist = OnlineMapsUtils.DistanceBetweenPointsD(new Vector2((float)x1, (float)lat), new Vector2((float)x2, (float)lat));
        if (zlData == null)
        { 
            zlData = new ZoomLatData
            {
                lat = lat,
                distanceMap = dist,
                distanceInDegrees = x1 - x2,
                zoom = OnlineMaps.instance.zoom
            };
        }
        else
        {
            zlData.lat = lat;
            zlData.distanceMap = dist;
            zlData.zoom = OnlineMaps.instance.zoom;
            zlData.distanceInDegrees = x1 - x2;
        }
    }

    /// <summary>
    /// Sends a request when forced (every zoom change) or when the centre has moved further, in
    /// degrees, than the longitude span recorded last time. The first call only records zlData and
    /// sends nothing. Example: span 0.2, centre moved 0.25, so a request goes out with radius
    /// distanceMap and the new centre becomes the reference point.
    /// </summary>
    public void hittestNewRequest(bool forceRequest)
    {
        if (OnlineMaps.instance == null)
        {
            return;
        }

        // Plain Euclidean distance in degrees over both longitude and latitude, compared directly
        // with the longitude span below.
        float distance = Vector2.Distance(new Vector2(OnlineMaps.instance.position.x, OnlineMaps.instance.position.y), lastRequestPosition);

        if (zlData == null)
        {
            initZoomLatData(OnlineMaps.instance.position.y);
            return;
        }

        if (distance > zlData.distanceInDegrees * 1 || forceRequest)
        {
            lastRequestPosition = new Vector2(OnlineMaps.instance.position.x, OnlineMaps.instance.position.y);

            // Refreshed before the request so the radius matches the current zoom and latitude.
            initZoomLatData(OnlineMaps.instance.position.y);

            WebProtocol.instance.getGeoPoints(OnlineMaps.instance.position.x, OnlineMaps.instance.position.y, zlData.distanceMap * 1);

            if (OnHittestRequest != null)
            {
                OnHittestRequest.Invoke();
            }
        }
    }

    /// <summary>
    /// Merges vote counts received over the socket, keyed by interaction id, into pinDatas. For
    /// each of a pin's two interaction ids, a socket count larger than the stored one replaces it,
    /// and the increase is added to totalVotes. Example: stored 10, socket 13, so the delta is 3
    /// and totalVotes rises by 3. Equal or smaller socket counts are ignored. When several
    /// increases occur, the last one found in array order is kept in lastDeltaVibes and
    /// lastShakedPin.
    /// </summary>
    public void immediateSocketUpdatePins()
    {
        int interactionId = 0;
        int votes = 0;

        Dictionary<int, int> lastData = WebProtocol.instance.socketReceivedData;

        lastDeltaVibes = 0;
        lastTotalVibes = 0;

        lastShakedPin = null;

        for (int i = 0; i < pinDatas.Length; i++)
        {
            interactionId = pinDatas[i].donaldInteractionId;
            votes = (int)pinDatas[i].donaldVotes;
            if ((lastData.ContainsKey(interactionId)) && (lastData[interactionId] > votes))
            {
                Debug.Log("Имеются сокетные данные (interactionId = " + interactionId + ") по Дональду = " + lastData[interactionId] + ", которые актуальнее данных с rest сервера (" + pinDatas[i].donaldVotes + ")");
                lastDeltaVibes = lastData[interactionId] - votes;
                lastShakedPin = pinDatas[i].pin;
                pinDatas[i].totalVotes += lastDeltaVibes;
                lastTotalVibes = pinDatas[i].totalVotes;
                pinDatas[i].donaldVotes = lastData[interactionId];
            }
            else
            {
                //rest данные актуальнее - ничего не делаем 
            }

            interactionId = pinDatas[i].hillaryInteractionId;
            votes = (int)pinDatas[i].hillaryVotes;
            if ((lastData.ContainsKey(interactionId)) && (lastData[interactionId] > votes))
            {
                Debug.Log("Имеются сокетные данные (interactionId = " + interactionId + ") по Хиллари = " + lastData[interactionId] + ", которые актуальнее данных с rest сервера (" + pinDatas[i].hillaryVotes + ")");
                lastDeltaVibes = lastData[interactionId] - votes;
                lastShakedPin = pinDatas[i].pin;
                pinDatas[i].totalVotes += lastDeltaVibes;
                lastTotalVibes = pinDatas[i].totalVotes;
                pinDatas[i].hillaryVotes = lastData[interactionId];
            }
            else
            {
                //rest данные актуальнее - ничего не делаем 
            }
            // Every pin is re-initialised whether or not its counts changed.
            pinDatas[i].pin.initData(pinDatas[i]);
        }
    }

    /// <summary>
    /// Destroys the objects of pins in oldPinData, creates a prefab instance for each entry of
    /// newPinData that lacks one, then rebuilds pins and pinTranforms from pinDatas. pinDatas is
    /// not assigned here, so it must already hold the new entries, and every entry must have a pin
    /// by this point because initData is called on each.
    /// </summary>
    public void initPins(List<PinData> newPinData, List<PinData> oldPinData)
    {
        int newPinDataCount = newPinData.Count;
        int oldPinDataCount = oldPinData.Count;

        bool play = false;


        // уничтожаем старые пины
        for (int i = 0; i < oldPinDataCount; i++)
        {
            if (oldPinData[i].pin != null)
            {
                Destroy(oldPinData[i].pin.gameObject);
            }
        }

        // создаем новые пины
        for (int i = 0; i < newPinDataCount; i++)
        {
            if (newPinData[i].pin == null)
            {
                // The new pin is parented to this object without keeping its world position, then
                // wired to this manager, the map and the self pin before its data is set.
                GameObject pinObject = Instantiate(pinPrefab);
                RectTransform rectTransform = pinObject.GetComponent<RectTransform>();
                rectTransform.SetParent(transform,false);
                rectTransform.localScale = Vector3.one;
                rectTransform.localRotation = Quaternion.identity;

                PinAnimatorController pin = pinObject.GetComponent<PinAnimatorController>();
                newPinData[i].pin = pin;
                newPinData[i].pin.manager = this;
                newPinData[i].pin.pinTransform.manager = this;
                newPinData[i].pin.pinTransform.rectTransform = rectTransform;
                newPinData[i].pin.pinTransform.map = onlineMaps;
                newPinData[i].pin.pinTransform.selfPin = selfPin;


                Button btn = pin.GetComponent<Button>();
                if (btn != null)
                {
                    btn.onClick.AddListener(pin.OnClick);
                }
            }
        }

        // заполняем новыми данными 
        if (pinTranforms.Length != pinDatas.Length)
        {
            // Array.Resize keeps existing elements and truncates or pads; the loop below
            // overwrites every slot.
            Array.Resize(ref pinTranforms, pinDatas.Length);
        }

        if (pins.Length != pinDatas.Length)
        {
            Array.Resize(ref pins, pinDatas.Length);
        }

        for (int i = 0; i < pinDatas.Length; i++)
        {
            pins[i] = pinDatas[i].pin;
            pins[i].initData(pinDatas[i]);
            pinTranforms[i] = pins[i].GetComponent<PinTransform>();
        }

        // Play update sound
        if (newPinData.Count > 0 || oldPinData.Count > 0)
        {
            play = true;
        }

        // обрезаем невидимые пины и переносим из необрезанной группы
        cropPins(GetComponent<AudioSource>(), play);
    }

    /// <summary>
    /// Pins whose anchored position lies outside a canvas-sized rectangle centred on zero are
    /// parented to inactivePinsContainer, and pins back inside return under this object. Example: a
    /// 1080×1920 canvas keeps x in [-540, 540] and y in [-960, 960]. The sound plays once if
    /// requested or if any pin came back, provided there is at least one pin. Sibling order is
    /// re-sorted at the end.
    /// </summary>
    public void cropPins(AudioSource audioSource, bool play = false)
    {
        int count = pinTranforms.Length;
        Debug.Log("CropPins " + count);
        float xMin = -canvasRect.sizeDelta.x * 0.5f;
        float yMin = -canvasRect.sizeDelta.y * 0.5f;
        float xMax = -xMin;
        float yMax = -yMin;
        RectTransform rectTransform;

        for (int i = 0; i < count; i++)
        {
            rectTransform = pinTranforms[i].rectTransform;
            if (rectTransform.anchoredPosition.x < xMin)
            {
                if (rectTransform.parent != inactivePinsContainer)
                {
                    rectTransform.SetParent(inactivePinsContainer, false);
                }
                continue;
            }
            else if (rectTransform.anchoredPosition.x > xMax)
            {
                if (rectTransform.parent != inactivePinsContainer)
                {
                    rectTransform.SetParent(inactivePinsContainer, false);
                }
                continue;
            }
            else if (rectTransform.anchoredPosition.y < yMin)
            {
                if (rectTransform.parent != inactivePinsContainer)
                {
                    rectTransform.SetParent(inactivePinsContainer, false);
                }
                continue;
            }
            else if (rectTransform.anchoredPosition.y > yMax)
            {
                if (rectTransform.parent != inactivePinsContainer)
                {
                    rectTransform.SetParent(inactivePinsContainer, false);
                }
                continue;
            }

            // renew visible pins
            if (rectTransform.parent == inactivePinsContainer)
            {
                rectTransform.SetParent(transform, false);
                play = true;
            }
        }

        if (audioSource != null && play && count > 0)
        {
            audioSource.Play();
        }

        sortPinsOnMap();
    }


    /// <summary>
    /// Coroutine started from OnEnable. It crops once, then waits frame by frame until the map
    /// centre differs from the last one processed, recrops, and sleeps 0.5 s, so cropping runs at
    /// most about twice a second. At minZoom it keeps waiting while the map's x scale is under
    /// 0.95, without recording the position, so the check repeats on the next frame.
    /// </summary>
    public IEnumerator updateManyPinsLoop()
    {
        float mapLng = 0, mapLat = 0;

        AudioSource audioSource = GetComponent<AudioSource>();

        cropPins(audioSource);

        while (true)
        {
            // ждать когда изменится положение карты
            while (onlineMaps.position.x == mapLng && onlineMaps.position.y == mapLat)
            {
                yield return null;
            }

            // Если минимальный, тогда ждать завершения анимации
            if (onlineMaps.zoom == minZoom)
            {
                if (onlineMaps.transform.localScale.x < 0.95f)
                {
                    yield return null;
                    continue;
                }
            }

            // обрезаем невидимые пины и переносим из необрезанной группы
            cropPins(audioSource);

            
            mapLng = onlineMaps.position.x;
            mapLat = onlineMaps.position.y;

            // Ждем полсекунды
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Switches each active pin and the self pin to AR presentation.
    /// </summary>
    public void gotoArMode()
    {
        for (int i = 0; i < pinTranforms.Length; i++)
        {
            if (pinTranforms[i].gameObject.activeSelf)
            {
                if (pinTranforms[i].manager == null)
                {
                    pinTranforms[i].manager = this;
                }
                pinTranforms[i].gotoArMode();
            }
        }
        if (selfPin != null)
        {
            selfPin.gotoArMode();
        }

        // Both loops are stopped and started by name, which only affects coroutines started by
        // name; restarting leaves a single copy of the AR loop running.
        StopCoroutine("updateManyPinsLoop");
        StopCoroutine("fixPinOrientationnArModeLoop");
        StartCoroutine("fixPinOrientationnArModeLoop");
    }

    /// <summary>
    /// Runs every frame until updateDragAll stops it: it reorients active pins and the self pin,
    /// then sorts pinTranforms by world z ascending and assigns sibling indices in that order, so
    /// pins with larger z render over those with smaller z.
    /// </summary>
    public IEnumerator fixPinOrientationnArModeLoop()
    {
        while (true)
        {
            for (int i = 0; i < pinTranforms.Length; i++)
            {
                if (pinTranforms[i].gameObject.activeSelf)
                {
                    if (pinTranforms[i].manager == null)
                    {
                        pinTranforms[i].manager = this;
                    }
                    pinTranforms[i].fixOrientation();
                }
            }
            if (selfPin != null)
            {
                selfPin.fixOrientation();
            }

            Array.Sort(pinTranforms, delegate (PinTransform x, PinTransform y)
            {
                if (x.transform.position.z > y.transform.position.z)
                {
                    return 1;
                }
                else if (x.transform.position.z < y.transform.position.z)
                {
                    return -1;
                }
                return 0;
            });

            for (int i = 0; i < pinTranforms.Length; i++)
            {
                pinTranforms[i].transform.SetSiblingIndex(i);
            }

            yield return null;
        }
    }

   
    // Sorting pins
    public void sortPinsOnMap()
    {
        if (pinTranforms != null)
        {
            // sort
            Array.Sort(pinTranforms, delegate (PinTransform x, PinTransform y)
            {
                if (x.transform.position.y > y.transform.position.y)
                {
                    return -1;
                }
                else if (x.transform.position.y < y.transform.position.y)
                {
                    return 1;
                }
                return 0;
            });

            // set ordering in parent group as sorting objects
            for (int i = 0; i < pinTranforms.Length; i++)
            {
                pinTranforms[i].rectTransform.SetSiblingIndex(i);
            }

            selfPin.rectTransform.SetSiblingIndex(0);
        }
    }

    /// <summary>
    /// Called on each map position change and during smooth zoom; each active pin and the self pin
    /// recompute their screen position through drag. Null slots are skipped. Any such update also
    /// stops the AR orientation loop.
    /// </summary>
    public void updateDragAll()
    {
        if (pinTranforms == null)
        {
            Debug.Log("pinTranforms == null -> exit");
            return;
        }

        for (int i = 0; i < pinTranforms.Length; i++)
        {
            if (pinTranforms[i] == null)
            {
                continue;
            }
            if (pinTranforms[i].gameObject.activeSelf)
            {
                if (pinTranforms[i].manager == null)
                {
                    pinTranforms[i].manager = this;
                }
                pinTranforms[i].drag();
            }
        }
        if (selfPin != null)
        {
            selfPin.drag();
        }

        StopCoroutine("fixPinOrientationnArModeLoop");
    }

    public void updateZoomAll()
    {
        float modif;

        // Converts the map's transform scale to zoom levels as log2 of the x scale: scale 2 gives
        // +1 and scale 0.5 gives -1. Pins then follow a smooth-zoom animation at a fractional
        // zoom, while the self pin uses the integer zoom only.
        modif = Mathf.Log(onlineMaps.transform.localScale.x) / Mathf.Log(2);
        for (int i = 0; i < pinTranforms.Length; i++)
        {
            if (pinTranforms[i] == null)
            {
                continue;
            }
            if (pinTranforms[i].gameObject.activeSelf)
            {
                if (pinTranforms[i].manager == null)
                {
                    pinTranforms[i].manager = this;
                }
                if (pinTranforms[i].map==null)
                {
                    pinTranforms[i].map = onlineMaps;
                }

                pinTranforms[i].updatePosition(pinTranforms[i].lng, pinTranforms[i].lat, onlineMaps.zoom + (double)modif);

            }
        }
        if (selfPin != null)
        {
            selfPin.updatePosition(selfPin.lng, selfPin.lat, onlineMaps.zoom);
        }

        sortPinsOnMap();
    }

    /// <summary>
    /// Pins are placed for the current view right away, and the crop loop is restarted by name so
    /// only one copy runs.
    /// </summary>
    void OnEnable()
    {
        mapUIScale = canvasRect.sizeDelta.y / onlineMaps.tilesetSize.y;

        onlineMaps.OnChangePosition += onChangePosition = () => {
            updateDragAll();
            hittestNewRequest(false);
        };

         onlineMaps.OnChangeZoom += onChangeZoom = () =>
        {
            if (onlineMaps.zoom < minZoom)
            {
                // The clamping write is made with dispatchEvents switched off, and it is switched
                // back on straight afterwards.
                onlineMaps.dispatchEvents = false;
                onlineMaps.zoom = minZoom;
                onlineMaps.dispatchEvents = true;
            }

            updateZoomAll();
            updateDragAll();
            hittestNewRequest(true);

            selfPin.updateRadiusRect();
        };

        updateZoomAll();
        updateDragAll();
        initMapSmoothZoom();
        StopCoroutine("updateManyPinsLoop");
        StartCoroutine("updateManyPinsLoop");
    }

    /// <summary>
    /// Removes only the handlers stored by OnEnable and initMapSmoothZoom; those added in Start
    /// stay attached.
    /// </summary>
    void OnDisable()
    {
        onlineMaps.OnChangePosition -= onChangePosition;
        onlineMaps.OnChangeZoom -= onChangeZoom;
        if (onlineMaps.control != null)
        {
            ((OnlineMapsTileSetControl)onlineMaps.control).OnSmoothZoomProcess -= onSmoothZoomProcess;
        }
    }

    /// <summary>
    /// Retries every 0.1 s through Invoke until the map's control exists. It then treats the
    /// control as an OnlineMapsTileSetControl, copies minZoom to it and subscribes the smooth-zoom
    /// handler. CancelInvoke first drops any pending retry, so at most one is queued.
    /// </summary>
    public void initMapSmoothZoom()
    {
        CancelInvoke("initMapSmoothZoom");
        if (onlineMaps.control != null)
        {
            ((OnlineMapsTileSetControl)onlineMaps.control).minZoom = minZoom;
            ((OnlineMapsTileSetControl)onlineMaps.control).OnSmoothZoomProcess += onSmoothZoomProcess = () =>
            {
                updateDragAll();
                selfPin.updateRadiusRect();
            };
        }
        else
        {
            Invoke("initMapSmoothZoom", 0.1f);
        }
    }

    // Pin selecting
    public void selectNearestGeoPin()
    {
        Vector2 userPosition = new Vector2(Input.location.lastData.longitude, Input.location.lastData.latitude);
        float minimalDistance = float.MaxValue;
        int minIndex = 0;
        float distance = 0f;
        for (int i = 0; i < pinDatas.Length; i++)
        {
            distance = OnlineMapsUtils.DistanceBetweenPoints(userPosition, new Vector2((float)pinDatas[i].lng, (float)pinDatas[i].lat)).magnitude;
            if (minimalDistance > distance)
            {
                minimalDistance = distance;
                minIndex = i;
            }
        }

        if (pinDatas != null && minIndex < pinDatas.Length)
        {
            setSelectedPin(pinDatas[minIndex].pin);
        }
    }

    /// <summary>
    /// The previous pin's highlight stops only when a different pin is chosen; choosing the same
    /// pin again just replays its animation.
    /// </summary>
    public void setSelectedPin(PinAnimatorController pin)
    {
        if (selectedPin != null && selectedPin != pin)
        {
            selectedPin.stopClosestPinAnimation();
        }


        selectedPin = pin;
        if (selectedPin != null)
        {
            selectedPin.playClosestPinAnimation();
        }

        if (placeName != null)
        {
            placeName.text = selectedPin.data.name;
        }
    }

    /// <summary>
    /// With nothing selected, the label shows one of two fixed texts, depending on whether
    /// WebProtocol.freeVotes is positive.
    /// </summary>
    public void clearSelectedPin()
    {
        if (selectedPin != null)
        {
            selectedPin.stopClosestPinAnimation();
        }
        selectedPin = null;

        if (placeName != null)
        {
            placeName.text = WebProtocol.freeVotes > 0 ? "1st try place" : "Secret place";
        }
    }

    public void moveMapToUser()
    {
        onlineMaps.position = new Vector2((float)selfPin.lng, (float)selfPin.lat);
    }

    /// <summary>
    /// Builds a one-stop route holding only the selected pin's data, then asks routeController to
    /// refresh everything; does nothing without a selection. The existing list is cleared and
    /// reused, so anything holding pinRoute.pins sees the new content.
    /// </summary>
    public void routeToPlace()
    {
        if (selectedPin != null)
        {
            if (pinRoute == null)
            {
                pinRoute = new RouteData();
            }
            if (pinRoute.pins == null)
            {
                pinRoute.pins = new List<PinData>();
            }
            pinRoute.pins.Clear();
            pinRoute.pins.Add(selectedPin.data);

            routeController.update(RouteController.UpdateState.ALL);
        }
    }

    /// <summary>
    /// One place from the server plus its scene view: pin is the controller created by initPins,
    /// and the vote fields are merged with socket counts by immediateSocketUpdatePins. route and
    /// RouteData.pins are both NonSerialized, so neither is saved with the component.
    /// </summary>
    [Serializable]
    public class PinData
    {
        public PinAnimatorController pin;

        public bool live = true;

        public uint id;
        public string name;
        public double lng;
        public double lat;
        public double distance;

        /// <summary>
        /// Held as float but cast to int when compared with socket counts.
        /// </summary>
        public float hillaryVotes;
        public float donaldVotes;
        public int totalVotes;
        public int donaldInteractionId;
        public int hillaryInteractionId;

        public int type;

        [NonSerialized]
        public RouteData route;
    }

    [Serializable]
    public class RouteData
    {
        public uint id;
        public string name;

        [NonSerialized]
        public List<PinData> pins;
    }
}
