/*
 * Places map pins in screen-space UI by projecting a pin's longitude and latitude with a Web
 * Mercator formula and offsetting the result by the map centre's own projection. updatePosition
 * caches the pin's projected position and zoom. drag, which SelfPinTransform hooks to map
 * movement, adds the projection of the negated map centre to that cached position, then applies
 * unit scale and a map offset. gotoArMode and fixOrientation move and resize the same transform
 * for the AR view around manager.radius. All projection goes through the static geoToWorldD, which
 * RouteController also uses with scale 1.
 */
using UnityEngine;

public class PinTransform : MonoBehaviour
{
    public const double Deg2Rad = System.Math.PI / 180;
    public RectTransform rectTransform;
    public OnlineMaps map;
    public SelfPinTransform selfPin;
    public PinManager manager;
    public static bool ArMode = false;
    public double lat;
    public double lng;
    public bool arMode = false;
    private double zoom = 0;

    /// <summary>
    /// Projected pin position written by updatePosition and read by drag. It stays zero until
    /// updatePosition runs with a non-null manager.
    /// </summary>
    private double[] positionAtLngLatD = new double[2];
    private double[] positionD = new double[2];
    /// <summary>
    /// Reference point subtracted from the scaled map's corner in drag to turn map displacement
    /// into a UI offset.
    /// </summary>
    private Vector3 WORLD_SCREEN_CENTER = new Vector3(-512, 0, 512);

    private float northAngleRadPreview1 = 0;
    private float northAngleRadPreview2 = 0;

    public PinAnimatorController pin;

    void Start()
    {
        init();
    }

    private void init() {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// Moves the pin onto a horizontal circle of manager.radius around the origin, in the direction
    /// it lies from selfPin. It then turns the pin to face the centre.
    /// </summary>
    public void gotoArMode() {
        Vector3 dir = transform.localPosition - selfPin.transform.localPosition;
        // The planar y offset becomes the z axis, so the pin lies on the XZ plane before it is
        // normalised and scaled to the radius.
        dir = new Vector3(dir.x, 0, dir.y);
        dir.Normalize();
        dir *= manager.radius;
        transform.localPosition = dir;
        transform.localRotation = Quaternion.LookRotation(transform.localPosition.normalized * -1, transform.up);
    }
    
    /// <summary>
    /// Scales the pin by how far along z it sits. For example, at z = 0 the scale is 2. At z equal
    /// to radius times the canvas z scale it is 2/(1+1) = 1. At the negative of that distance, the
    /// second formula gives 1/(0.5-0.2), about 3.33.
    /// </summary>
    public void fixOrientation() {
	    float distScale = 1;
	    // The scale is radius divided by half the radius times (1 + z/(radius*canvasScaleZ)), so
	    // it shrinks as z grows.
	    distScale = manager.radius / (0.5f * manager.radius * (1+transform.position.z / (manager.radius * manager.canvasRect.localScale.z)));

	    if (transform.position.z < 0)
	    {
		    distScale = manager.radius / (manager.radius * (0.5f - 0.2f * Mathf.Abs(transform.position.z) / (manager.radius * manager.canvasRect.localScale.z)));
	    }
        
	    transform.localScale = Vector3.one * distScale;

        // Rotation is reset to identity in world space, whatever the scale branch was.
        transform.rotation = Quaternion.identity;
        
    }

    /// <summary>
    /// Repositions the pin against the current map centre, using the lng/lat and zoom last stored
    /// by updatePosition.
    /// </summary>
    public void drag() {
        init();
        map.GetPosition(out positionD[0], out positionD[1]);
        // Projects the negated map centre with the manager's scale and writes it back into
        // positionD, replacing the raw coordinates read just above.
        geoToWorldD(-positionD[0], -positionD[1], zoom, out positionD[0], out positionD[1], manager.magicConstant, manager.scale);
	    Vector2 offset = Vector2.zero;
	    float unitScale = 1;
	    if (manager.onlineMaps != null) {
            unitScale = manager.onlineMaps.transform.localScale.x;
	    }
	    Vector3 localPosition = new Vector3 ((float)(positionD [0] + positionAtLngLatD [0]), (float)(positionD [1] + positionAtLngLatD [1]), 0);
	    // With a unit-scaled map, the position is scaled and shifted by the map's moved corner.
	    // The corner sits 512 units times the scale from its local position, compared with
	    // WORLD_SCREEN_CENTER and multiplied by mapUIScale.
	    if (unitScale != 1) {
		    localPosition.Set(localPosition.x * unitScale, localPosition.y * unitScale, localPosition.z * unitScale);

		    float mapAddSize = 512 * manager.onlineMaps.transform.localScale.x;
		    Vector3 deltaPos = manager.onlineMaps.transform.localPosition + new Vector3(-mapAddSize, 0, mapAddSize) - WORLD_SCREEN_CENTER;
		    offset = new Vector2 (-deltaPos.x * manager.mapUIScale, -deltaPos.z * manager.mapUIScale);
	    }
        transform.localPosition = localPosition + new Vector3(offset.x, offset.y, 0);
        transform.localRotation = Quaternion.identity;
    }
    /// <summary>
    /// Returns the same centre-plus-pin sum as drag, but projects the map centre with geoToWorldD's
    /// default scale and applies no unit scale or offset.
    /// </summary>
    private Vector2 get2DOnMapPosition()
    {
        double[] dPos = new double[2];
        map.GetPosition(out dPos[0], out dPos[1]);
        geoToWorldD(-dPos[0], -dPos[1], zoom, out dPos[0], out dPos[1], manager.magicConstant);
        
        return new Vector2((float)(dPos[0] + positionAtLngLatD[0]),
            (float)(dPos[1] + positionAtLngLatD[1]));
    }
    
    [ContextMenu ("updatePosition")]
    public void updatePosition(double lng, double lat, double zoom)
    {
        this.lng = lng;
        this.lat = lat;
        this.zoom = zoom;
        if (manager == null)
        {
            return;
        }
        geoToWorldD(lng, lat, zoom, out positionAtLngLatD[0], out positionAtLngLatD[1], manager.magicConstant, manager.scale);
    }
    /// <summary>
    /// Web Mercator projection into scene units. Longitude maps to 0..1 across the world and
    /// latitude through the log-tangent formula, both scaled by 256·2^zoom pixels. From tile units,
    /// magicConstant·2^zoom is subtracted, then the result is scaled by 256·scale and shifted by
    /// half the world size. For example, lng 0, lat 0, zoom 0 gives tileX = 128.5/256 ≈ 0.50195 and
    /// offset 0.3. worldX = 0.20195·640 − 128 = 1.25 and worldY = −1.25.
    /// </summary>
    public static void geoToWorldD(double lng, double lat, double zoom, out double worldX, out double worldY, double magicConstant = 0.3, double scale = 2.5)
    {
        double   tileX, tileY, origin, offsetX, offsetY, temp;

        temp = System.Math.Sin(lat * Deg2Rad);
        lng = (lng + 180d) / 360d;
        lat = 0.5d - System.Math.Log((1 + temp) / (1 - temp)) / (System.Math.PI * 4);
        
        // The shift truncates a fractional zoom to an int, while the offset below uses the full
        // float zoom.
        double drawSize = 256 << (int)zoom; // tile size * 2^zoom
        
        double px = lng * drawSize + 0.5d;
        double py = lat * drawSize + 0.5d;
        tileX = (px) / 256d;
        tileY = (py) / 256d;
        
        offsetY = offsetX = magicConstant * Mathf.Pow(2, (float)zoom);
        
        origin = -0.5 * drawSize;
        // The y axis is flipped, so the vertical shift uses +drawSize/2 instead of the horizontal
        // origin.
        temp = -origin;
        scale = 256 * scale;
        worldX = (tileX - offsetX) * scale + origin;
        worldY = -(tileY - offsetY) * scale + temp;
    }
}
