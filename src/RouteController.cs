/*
 * Builds route lines between the user and the route pins by asking a Directions web service for
 * each leg and drawing the decoded polylines. updateSegments makes one RouteSegment per pin pair
 * and starts its load. loadingSegmentsLoop advances each loading segment's request once per frame.
 * A finished segment decodes its points and asks the controller to redo the layout. updateLayout
 * projects all points relative to the first segment's start into initialPos. updatePosition shifts
 * the line objects by the map centre's projection. LateUpdate re-runs layout on zoom changes and
 * position on pan, and update dispatches the flag combinations in the order points, layout, then
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using SimpleJSON;

using UnityEngine;

public partial class RouteController : MonoBehaviour
{
	[Serializable]
	public class RouteSegment
	{
		public RouteController controller;
		public RouteTravelMode mode;
		public SegmentStatus status;
		public IEnumerator loadIterator;
		public string name = "unknown";
		/// <summary>
		/// Endpoints are stored as [longitude, latitude], and wayPoints as Vector2 with x =
		/// longitude, y = latitude.
		/// </summary>
		public double[] startPoint = new double[2];
		public double[] endPoint = new double[2];
		public List<Vector2> wayPoints = new List<Vector2>();
		/// <summary>
		/// Decoded route points, as Vector2 with x = longitude and y = latitude. An empty list
		/// makes updateLayout fall back to endPoint.
		/// </summary>
		public List<Vector2> subPoints = new List<Vector2>();
		
		public SegmentStatus getStatus()
		{
			return status;
		}
		public void deinit()
		{
			status = SegmentStatus.UNKNOWN;
			name = "unknown";
			subPoints.Clear();
		}
		[ContextMenu("Initialize")]
		public void initialize()
		{
			if (status != SegmentStatus.UNKNOWN && status != SegmentStatus.ERROR)
				return;
			if (controller == null)
				return;

			Debug.Log("//Получаем итератор для загрузки");
			loadIterator = load().GetEnumerator();
			loadIterator.MoveNext();

			// An empty queue means no loop is running, since the loop stops itself once the queue
			// is empty, so the loop is started here.
			if (controller.loadingSegments.Count == 0)
			{
				Debug.Log("//Если еще ни один сегмент не загружается. Надо запустить цикл загрузки");
				controller.loadingSegments.Add(this);
				controller.StartCoroutine("loadingSegmentsLoop");
			}
			else if (!controller.loadingSegments.Contains(this))
			{
				Debug.Log("//Добавляем в загрузку");
				controller.loadingSegments.Add(this);
			}
		}

		/// <summary>
		/// Builds the request with "lat,lng" order, reversing the stored [lng, lat] order.
		/// InvariantCulture keeps the decimal point from becoming a comma. The enum name is sent as
		/// the mode value.
		/// </summary>
		public string getUrl()
		{
			string url = string.Format("http://maps.googleapis.com/maps/api/directions/json?origin={0}&destination={1}&mode={2}", 
			                           startPoint[1].ToString(CultureInfo.InvariantCulture) + "," + startPoint[0].ToString(CultureInfo.InvariantCulture), 
			                           endPoint[1].ToString(CultureInfo.InvariantCulture) + "," + endPoint[0].ToString(CultureInfo.InvariantCulture),
			                           mode.ToString());
			if (wayPoints.Count > 0)
			{
				url += "&waypoints=";
				for(int i = 0; i < wayPoints.Count; i++)
				{
					// Several waypoints are separated by |.
					url += (i > 0 ? "|" : "") + wayPoints[i].y.ToString(CultureInfo.InvariantCulture) + "," + wayPoints[i].x.ToString(CultureInfo.InvariantCulture);
				}
			}
			return url;
		}
		/// <summary>
		/// Iterator driven by loadingSegmentsLoop. While the request is pending it yields, keeping
		/// the status LOADING. On a request error it ends with ERROR. Otherwise it parses the
		/// reply, fills subPoints, marks READY and triggers a layout pass.
		/// </summary>
		public System.Collections.IEnumerable load()
		{
			status = SegmentStatus.LOADING;
			string url = getUrl();
			Debug.Log("url" + url);
			WWW www = new WWW(url);
			while (!www.isDone)
			{
				yield return null;
			}
			
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.Log("CONNECTION ERROR");
				status = SegmentStatus.ERROR;
				yield break;
			}
			status = SegmentStatus.INITIALIZING;

			JSONNode json = readTextIntoJSON(www);
			readJSONIntoPoints(json, subPoints);
			
			status = SegmentStatus.READY;
			controller.update(UpdateState.LAYOUT);
		}
		JSONNode readTextIntoJSON(WWW www)
		{
			Debug.Log(www.text);
			return JSON.Parse(www.text);
		}
		/// <summary>
		/// Only the first route is read. Each leg's steps are walked in order and every step
		/// polyline is appended, so the legs join into one point list. Any status other than "OK"
		/// leaves the list empty.
		/// </summary>
		public void readJSONIntoPoints(JSONNode json, List<Vector2> subPoints)
		{
			subPoints.Clear();
			if (json["status"] == "OK")
			{
				int indexRoute;
				int lengthRoutes;
				JSONNode routes;
				
				int indexLegs;
				int lengthLegs;
				JSONNode legs;
				
				string points;
				
				// Despite the names, routes holds the legs of the first route and legs holds each
				// leg's steps.
				routes = json["routes"][0]["legs"];
				lengthRoutes = routes.Count;
				// The segment name is the start address of the last leg. Max keeps the index at 0
				// when there are no legs.
				name = routes[Mathf.Max(0, lengthRoutes-1)]["start_address"];
				
				for (indexRoute = 0; indexRoute < lengthRoutes; indexRoute++)
				{
					legs = routes[indexRoute]["steps"];
					{
						lengthLegs = legs.Count;
						for(indexLegs = 0; indexLegs < lengthLegs; indexLegs++)
						{
							points = legs[indexLegs]["polyline"]["points"];
							decodePolyline(ref points, subPoints);
						}
					}
				}
			}
			else
			{
				Debug.Log("status не OK, а " + json["status"]);
			}
		}
		/// <summary>
		/// Decodes the encoded polyline format. Each value is a run of characters minus 63, with 5
		/// data bits each and 0x20 marking that another chunk follows. The low bit of the result
		/// holds the sign, and values are deltas in 1e-5 degrees added to the running latitude and
		/// longitude. For example, "A@" gives A → 2 → +1 and @ → 1 → −1, adding the point (x
		/// −0.00001, y 0.00001).
		/// </summary>
		public void decodePolyline(ref string polyline, List<Vector2> points)
		{
			byte[] charList = System.Text.Encoding.ASCII.GetBytes(polyline);
			int len = polyline.Length;
			int result;
			int indexChar = 0;
			byte b = 0;
			byte shiftPerByte = 0;
			
			float deltaLatitude = 0;
			float deltaLongtitude = 0;
			float latitude = 0;
			float longtitude = 0;
			
			float latitudeFinal = 0;
			float longtitudeFinal = 0;
			
			while (indexChar < len)
			{
				shiftPerByte = 0;
				result = 0;
				do
				{
					b = (byte)(charList[indexChar++] - 63);
					// Masking the shift with 31 keeps it within the width of an int.
					result |= (b & 0x1f) << (shiftPerByte & 31);
					shiftPerByte += 5;
				} while (b >= 0x20);
				// Zigzag sign: an odd result is negative. For example, 3 gives ~1 = −2.
				deltaLatitude = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
				latitude += deltaLatitude;
				
				shiftPerByte = 0;
				result = 0;
				do
				{
					b = (byte)(charList[indexChar++] - 63);
					result |= (b & 0x1f) << (shiftPerByte & 31);
					shiftPerByte += 5;
				} while (b >= 0x20);
				deltaLongtitude = ((result & 1) != 0 ? ~(result >> 1) : (result >> 1));
				longtitude += deltaLongtitude;
				
				latitudeFinal = latitude * 1e-5f;
				longtitudeFinal = longtitude * 1e-5f;
				// Stored as (longitude, latitude) to match the wayPoints convention.
				points.Add(new Vector2(longtitudeFinal, latitudeFinal));
			}
		}
	}
}

public partial class RouteController : MonoBehaviour
{
	/// <summary>
	/// The value names are sent as-is in the request URL by getUrl, so renaming them changes the
	/// request.
	/// </summary>
	public enum RouteTravelMode
	{
		driving,
		walking,
		bicycling,
		transit
	}
	public enum SegmentStatus
	{
		UNKNOWN,
		LOADING,
		ERROR,
		INITIALIZING,
		READY
	}
	/// <summary>
	/// Bit flags for update. ALL combines the three steps.
	/// </summary>
	public enum UpdateState
	{
		POINTS = 0x0001,
		LAYOUT = 0x0002,
		POSITION = 0x0004,
		ALL = POINTS | LAYOUT | POSITION
	}
}

public partial class RouteController : MonoBehaviour
{
	/// <summary>
	/// Set in Start to the last controller that started.
	/// </summary>
	public static RouteController instance;

	public PinManager manager;
	public LineConstructor lineConstructor;
	public LineConstructor previewLineConstructor;
	public List<RouteSegment> segments = new List<RouteSegment>();
	/// <summary>
	/// Segments whose requests are still being advanced by loadingSegmentsLoop. The loop removes
	/// each one once its status leaves LOADING.
	/// </summary>
	public List<RouteSegment> loadingSegments = new List<RouteSegment>();
	/// <summary>
	/// Projected start of the first segment at the current zoom. All line points are relative to
	/// it.
	/// </summary>
	public double[] initialPos = new double[2];
	public RouteTravelMode mode;
	float cachedMapPositionX;
	float cachedMapPositionY;
	float cachedMapZoom;
	
	void Start()
	{
		instance = this;
		init();
	}
	
	void OnEnable()
	{
		init();
		// Deactivation stopped the loop; segments still in the list go on loading.
		if (loadingSegments.Count > 0)
		{
			StopCoroutine("loadingSegmentsLoop");
			StartCoroutine("loadingSegmentsLoop");
		}
	}
	/// <summary>
	/// Without a LineConstructor on this object or assigned, the controller disables itself.
	/// </summary>
	public void init()
	{
		if (lineConstructor == null)
		{
			lineConstructor = GetComponent<LineConstructor>();
			if (lineConstructor == null)
			{
				enabled = false;
				Debug.Log("LineConstructor is null (RouteController)");
				return;
			}
		}
	}
	public void updateSelfPosition(Vector2 selfPosition)
	{
	}
	/// <summary>
	/// Moves both line objects by the initial point minus the map centre, both projected at scale
	/// 1, so the relative route points line up under the panned map.
	/// </summary>
	public void updatePosition()
	{
		if(OnlineMaps.instance == null)
		{
			return ;
		}
		double[] position = new double[2];
		OnlineMaps.instance.GetPosition(out position[0], out position[1]);
		PinTransform.geoToWorldD(position[0], position[1], OnlineMaps.instance.zoom, out position[0], out position[1], manager.magicConstant, 1);
		
		lineConstructor.transform.localPosition = new Vector3 ((float)(initialPos[0] - position[0]), 
		                                                       (float)(initialPos[1] - position[1]), lineConstructor.transform.localPosition.z);
		if(previewLineConstructor != null)
		{
			previewLineConstructor.transform.localPosition = new Vector3 ((float)(initialPos[0] - position[0]), 
			                                                              (float)(initialPos[1] - position[1]), previewLineConstructor.transform.localPosition.z);
		}
	}
	/**
	 * позиция рассчитывается непосредственно в момненты прихода точек входящего пути
	 * */
	public void updateLayout()
	{
		int lengthSegments = segments.Count;
		lineConstructor.points.Clear();
		if(previewLineConstructor != null)
		{
			previewLineConstructor.points.Clear();
		}
		if(OnlineMaps.instance == null)
		{
			return ;
		}
		float zoom = OnlineMaps.instance.zoom;
		
		double[] nextPointPosition = new double[2];
		
		if (initialPos == null)
		{
			initialPos = new double[2];
		}
		else if(initialPos.Length < 2)
		{
			Array.Resize(ref initialPos, 2);
		}
		int indexFullSegments = 0;
		for (int indexSegments = 0; indexSegments < lengthSegments; indexSegments++)
		{
			if(indexSegments == 0)
			{
				// The first segment's start defines initialPos and becomes point (0,0) of both
				// lines.
				PinTransform.geoToWorldD(segments[indexSegments].startPoint[0], segments[indexSegments].startPoint[1], zoom, 
				                         out initialPos[0], out initialPos[1], manager.magicConstant, 1);
				if(previewLineConstructor != null)
				{
					previewLineConstructor.points.Add(Vector2.zero);
				}
				lineConstructor.points.Add(Vector2.zero);
			}
			if(segments[indexSegments].subPoints.Count > 0)
			{
				List<Vector2> subPoints = segments[indexSegments].subPoints;
				int lengthSubPoints = subPoints.Count;
				indexFullSegments++;
				//сначала вычисляем позиции сабподинтов
				for (int indexSubPoints = 0; indexSubPoints < lengthSubPoints; indexSubPoints++)
				{
					PinTransform.geoToWorldD(subPoints [indexSubPoints].x, subPoints [indexSubPoints].y, zoom, 
					                         out nextPointPosition[0], out nextPointPosition[1], manager.magicConstant, 1);
					nextPointPosition[0] -= initialPos[0];
					nextPointPosition[1] -= initialPos[1];
					lineConstructor.points.Add(new Vector2((float)nextPointPosition[0], (float)nextPointPosition[1]));
				}
				// nextPointPosition still holds the last subpoint here, so the preview gets the
				// segment's end.
				if(previewLineConstructor != null)
				{
					previewLineConstructor.points.Add(new Vector2((float)nextPointPosition[0], (float)nextPointPosition[1]));
				}
			}
			else
			{
				//если сабпоинтов нет, будет расчитываться позиция точки конца каждого сегмента
				PinTransform.geoToWorldD(segments[indexSegments].endPoint[0], segments[indexSegments].endPoint[1], zoom, 
				                         out nextPointPosition[0], out nextPointPosition[1], manager.magicConstant, 1);
				nextPointPosition[0] -= initialPos[0];
				nextPointPosition[1] -= initialPos[1];
				if(previewLineConstructor != null)
				{
					previewLineConstructor.points.Add(new Vector2((float)nextPointPosition[0], (float)nextPointPosition[1]));
				}
				else
				{
					lineConstructor.points.Add(new Vector2((float)nextPointPosition[0], (float)nextPointPosition[1]));
				}
			}
		}
		
		if(previewLineConstructor != null)
		{
			previewLineConstructor.rebuild();

			// Once every segment has loaded, including when there are none, the preview's
			// animators are hidden and the preview is set inactive after 2 seconds. Otherwise it
			// is shown again.
			if(indexFullSegments == lengthSegments)
			{
				LineAnimator[] animators = previewLineConstructor.GetComponentsInChildren<LineAnimator>();
				for(int indexAnimators = 0; indexAnimators < animators.Length; indexAnimators++)
				{
					animators[indexAnimators].hide();
				}
				// Cancelling first keeps only the latest scheduled deactivation.
				previewLineConstructor.CancelInvoke("setInactive");
				previewLineConstructor.Invoke("setInactive", 2);
			}
			else if(!previewLineConstructor.gameObject.activeSelf)
			{
				previewLineConstructor.gameObject.SetActive(true);
			}
		}
		lineConstructor.rebuild();
	}
	public void clear()
	{
		segments.Clear();
		updateLayout();
	}
	/**
	 * Надо вычислить существующие сегменты и, если надо, запросить данные по нужным.
	 * */
	public void updateSegments()
	{
		int prevLengthSegments = 0;
		List<PinManager.PinData> list = null;
		if (manager.pinRoute != null)
		{
			prevLengthSegments = manager.pinRoute.pins.Count;
			list = manager.pinRoute.pins;
		}
		//Single first segment (start with route)
		segments.Clear();

		if(prevLengthSegments > 0)
		{
			Debug.Log("Маршрут от текущего положения до первого пина");
			PinTransform selfTransform = manager.selfPin;
			RouteSegment startSegment = new RouteSegment();
			startSegment.controller = this;
			startSegment.mode = mode;
			startSegment.startPoint[0] = selfTransform.lng;
			startSegment.startPoint[1] = selfTransform.lat;
			startSegment.endPoint[0] = list[0].lng;
			startSegment.endPoint[1] = list[0].lat;
			
			startSegment.initialize();
			segments.Add(startSegment);
		}
		//Multiple other segments
		for (int i = 0; i < prevLengthSegments - 1; i++)
		{
			Debug.Log("Маршрут от одного пина до другого");
			RouteSegment nextSegment = new RouteSegment();
			nextSegment.controller = this;
			nextSegment.mode = mode;
			nextSegment.startPoint[0] = list[i].lng;
			nextSegment.startPoint[1] = list[i].lat;
			nextSegment.endPoint[0] = list[i + 1].lng;
			nextSegment.endPoint[1] = list[i + 1].lat;
			
			nextSegment.initialize();
			segments.Add(nextSegment);
		}
	}
	/// <summary>
	/// Exact flag checks run the steps in the order points, layout, position. Position needs the
	/// initialPos that layout sets.
	/// </summary>
	public void update(UpdateState states)
	{
		if ((states & UpdateState.ALL) == UpdateState.ALL)
		{
			updateSegments();
			updateLayout();
			updatePosition();
		}
		else
		{
			if ((states & UpdateState.POINTS) == UpdateState.POINTS)
			{
				updateSegments();
			}
			if ((states & UpdateState.LAYOUT) == UpdateState.LAYOUT)
			{
				updateLayout();
			}
			if ((states & UpdateState.POSITION) == UpdateState.POSITION)
			{
				updatePosition();
			}
		}
	}
	/// <summary>
	/// Advances every LOADING segment by one step per frame. Any other status removes the segment,
	/// and the index is stepped back so the shifted next item is not skipped. The loop ends when
	/// the queue is empty, so initialize or OnEnable must restart it.
	/// </summary>
	public IEnumerator loadingSegmentsLoop()
	{
		while (true)
		{
			for(int indexSegments = 0; indexSegments < loadingSegments.Count; indexSegments++)
			{
				RouteSegment segment = loadingSegments[indexSegments];
				SegmentStatus status = segment.getStatus();
				switch (status)
				{
				case SegmentStatus.LOADING:
					segment.loadIterator.MoveNext();
					break;
				case SegmentStatus.UNKNOWN:
				case SegmentStatus.ERROR:
				case SegmentStatus.INITIALIZING:
				case SegmentStatus.READY:
					loadingSegments.Remove(segment);
					indexSegments--;
					break;
				}
			}
			if(loadingSegments.Count == 0)
			{
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Zoom changes re-project every point, while pure panning only moves the line objects. Cached
	/// values start at zero, so the first frame with a map usually triggers both.
	/// </summary>
	void LateUpdate()
	{
		if (OnlineMaps.instance == null)
		{
			return;
		}
		if (OnlineMaps.instance.zoom != cachedMapZoom)
		{
			cachedMapZoom = OnlineMaps.instance.zoom;
			update(UpdateState.LAYOUT | UpdateState.POSITION);
		}
		if (OnlineMaps.instance.position.x != cachedMapPositionX || OnlineMaps.instance.position.y != cachedMapPositionY)
		{
			cachedMapPositionX = OnlineMaps.instance.position.x;
			cachedMapPositionY = OnlineMaps.instance.position.y;
			update(UpdateState.POSITION);
		}
	}
}
