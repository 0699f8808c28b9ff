// Replacement for the map plugin (OnlineMaps, OnlineMapsControlBase, OnlineMapsTileSetControl,
// OnlineMapsUtils): a small working map state (centre, zoom, tileset size) with change events,
// Web Mercator corners, touch drag and pinch zoom, and distances. Draws no tiles. The plugin's
// enums stay in src/.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class OnlineMaps : MonoBehaviour
{
    public static OnlineMaps instance;

    /// <summary>Size of the tileset in pixels (256 a tile).</summary>
    public Vector2 tilesetSize = new Vector2(1024, 1024);

    /// <summary>When false, changing position or zoom raises no events.</summary>
    public bool dispatchEvents = true;

    public Action OnChangePosition;
    public Action OnChangeZoom;

    double lng;
    double lat;
    int _zoom = 3;
    OnlineMapsControlBase _control;

    internal const int MIN_ZOOM = 3;
    internal const int MAX_ZOOM = 20;
    const double MAX_LAT = 85.05112878;

    void Awake()
    {
        instance = this;
        _control = GetComponent<OnlineMapsControlBase>();
    }

    void OnEnable()
    {
        instance = this;
    }

    public OnlineMapsControlBase control
    {
        get
        {
            if (_control == null)
            {
                _control = GetComponent<OnlineMapsControlBase>();
            }
            return _control;
        }
    }

    /// <summary>Map centre, x longitude and y latitude.</summary>
    public Vector2 position
    {
        get { return new Vector2((float)lng, (float)lat); }
        set { SetPosition(value.x, value.y); }
    }

    public int zoom
    {
        get { return _zoom; }
        set
        {
            int z = Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, value));
            if (z == _zoom)
            {
                return;
            }
            _zoom = z;
            if (dispatchEvents && OnChangeZoom != null)
            {
                OnChangeZoom();
            }
        }
    }

    /// <summary>Sets the centre; longitude wraps to -180..180, latitude is kept within Mercator's range.</summary>
    public void SetPosition(double lng, double lat)
    {
        lng = ((lng + 180) % 360 + 360) % 360 - 180;
        lat = Math.Max(-MAX_LAT, Math.Min(MAX_LAT, lat));
        if (lng == this.lng && lat == this.lat)
        {
            return;
        }
        this.lng = lng;
        this.lat = lat;
        if (dispatchEvents && OnChangePosition != null)
        {
            OnChangePosition();
        }
    }

    public void GetPosition(out double lng, out double lat)
    {
        lng = this.lng;
        lat = this.lat;
    }

    public void GetTopLeftPosition(out double lng, out double lat)
    {
        GetCorner(-1, out lng, out lat);
    }

    public void GetBottomRightPosition(out double lng, out double lat)
    {
        GetCorner(1, out lng, out lat);
    }

    /// <summary>Centre pixel plus or minus half the tileset, at the current zoom (pixel y grows southward).</summary>
    void GetCorner(int sign, out double lng, out double lat)
    {
        double px, py;
        GeoToPixel(this.lng, this.lat, _zoom, out px, out py);
        PixelToGeo(px + sign * tilesetSize.x / 2.0, py + sign * tilesetSize.y / 2.0, _zoom, out lng, out lat);
    }

    /// <summary>Web Mercator: degrees to world pixels at a zoom (256 << zoom pixels around the world).</summary>
    internal static void GeoToPixel(double lng, double lat, int zoom, out double px, out double py)
    {
        double size = 256.0 * Math.Pow(2, zoom);
        double sin = Math.Sin(lat * Math.PI / 180);
        px = (lng + 180) / 360 * size;
        py = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size;
    }

    internal static void PixelToGeo(double px, double py, int zoom, out double lng, out double lat)
    {
        double size = 256.0 * Math.Pow(2, zoom);
        lng = px / size * 360 - 180;
        lat = Math.Atan(Math.Sinh(Math.PI - 2 * Math.PI * py / size)) * 180 / Math.PI;
    }
}

/// <summary>Base of the map's input controls.</summary>
public class OnlineMapsControlBase : MonoBehaviour
{
}

/// <summary>
/// Touch input of a tileset map: one finger drags the map, two fingers scale the map's transform
/// while they pinch and change the zoom by the pinch on release.
/// </summary>
public class OnlineMapsTileSetControl : OnlineMapsControlBase
{
    public int minZoom = OnlineMaps.MIN_ZOOM;

    /// <summary>Raised each frame the pinch changes the map's scale.</summary>
    public Action OnSmoothZoomProcess;

    OnlineMaps map;
    bool dragging;
    Vector2 lastTouch;
    bool pinching;
    bool overUI;
    float startDistance;

    void Update()
    {
        if (map == null)
        {
            map = GetComponent<OnlineMaps>();
            if (map == null) return;
        }
        int count = Input.touchCount;
        // A gesture that begins on a UI element belongs to the UI, not to the map.
        if (count == 0) overUI = false;
        else if (!dragging && !pinching && !overUI && EventSystem.current != null) overUI = EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId);
        if (overUI) return;
        if (count >= 2)
        {
            dragging = false;
            float distance = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            if (!pinching)
            {
                pinching = true;
                startDistance = distance;
            }
            else if (startDistance > 0)
            {
                SetScale(Math.Max(0.01f, distance / startDistance));
            }
            return;
        }
        if (pinching)
        {
            pinching = false;
            float scale = map.transform.localScale.x;
            int steps = (int)Math.Round(Math.Log(scale, 2));
            SetScale(1);
            map.zoom = Math.Max(map.zoom + steps, minZoom);
        }
        if (count == 1)
        {
            Vector2 touch = Input.GetTouch(0).position;
            if (dragging)
            {
                Drag(touch - lastTouch);
            }
            lastTouch = touch;
            dragging = true;
        }
        else
        {
            dragging = false;
        }
    }

    void SetScale(float scale)
    {
        if (map.transform.localScale.x == scale) return;
        map.transform.localScale = Vector3.one * scale;
        // The tileset is scaled about its centre, which sits at (-w/2, 0, h/2) at scale 1.
        map.transform.localPosition = new Vector3(map.tilesetSize.x * 0.5f * (scale - 1), 0, map.tilesetSize.y * 0.5f * (1 - scale));
        if (OnSmoothZoomProcess != null) OnSmoothZoomProcess();
    }

    /// <summary>Moves the centre so the map follows the finger (screen y up, map pixel y down).</summary>
    void Drag(Vector2 screenDelta)
    {
        if (screenDelta.x == 0 && screenDelta.y == 0) return;
        double pixelsPerScreen = Screen.height > 0 ? map.tilesetSize.y / Screen.height : 1;
        double lng, lat, px, py;
        map.GetPosition(out lng, out lat);
        OnlineMaps.GeoToPixel(lng, lat, map.zoom, out px, out py);
        px -= screenDelta.x * pixelsPerScreen;
        py += screenDelta.y * pixelsPerScreen;
        OnlineMaps.PixelToGeo(px, py, map.zoom, out lng, out lat);
        map.SetPosition(lng, lat);
    }
}

public static class OnlineMapsUtils
{
    const double EARTH_RADIUS = 6371;

    /// <summary>East-west (at the mean latitude) and north-south distances in km between two lng/lat points.</summary>
    public static Vector2 DistanceBetweenPoints(Vector2 a, Vector2 b)
    {
        double kmPerDegree = EARTH_RADIUS * Math.PI / 180;
        double meanLat = (a.y + b.y) / 2.0 * Math.PI / 180;
        double dx = Math.Abs(b.x - a.x) * kmPerDegree * Math.Cos(meanLat);
        double dy = Math.Abs(b.y - a.y) * kmPerDegree;
        return new Vector2((float)dx, (float)dy);
    }

    /// <summary>Great-circle distance in km (haversine).</summary>
    public static double DistanceBetweenPointsD(Vector2 a, Vector2 b)
    {
        double lat1 = a.y * Math.PI / 180, lat2 = b.y * Math.PI / 180;
        double dLat = lat2 - lat1, dLng = (b.x - a.x) * Math.PI / 180;
        double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        return 2 * EARTH_RADIUS * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }
}
