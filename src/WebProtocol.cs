/*
 * Connects the map's pins to a poll backend over HTTP and a websocket, moves the map to the device
 * location, and hands off to another app. Map movement calls getGeoPoints; its coroutine downloads
 * points, posts their interaction ids to fetch vote sums, and writes those sums back into the same
 * JSON tree. readPoints then reconciles PinManager.pinDatas in place, reusing old pin objects
 * before creating new ones. Voting runs connectWebSocket, then an open flag picked up in Update,
 * then sendVote, then a stat update or a timeout that closes the socket and raises OnSocketClose
 * or OnSocketError. Socket callbacks run off the main thread, so they only set flags and fill
 * socketReceivedData.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;
using System.Collections.Generic;
using System;
using System.Globalization;

public class WebProtocol: MonoBehaviour
{
	public const string HTTP_SERVER_URL = "http://api.pollmap.example";

	public const string WS_SERVER_URL = "ws://api.pollmap.example";

	/// <summary>
	/// Set in Start, so it is null until this component's Start has run.
	/// </summary>
	public static WebProtocol instance;

	public GameObject gestureDebug;

	// Получение геоточек и информации по ним

	private bool _geoPointsBusy = false;

	/// <summary>
	/// These hold the most recently requested coordinates and radius. The next line holds the
	/// request in flight, and getGeoPointsLoop repeats until the two sets agree.
	/// </summary>
	public double needlng = 37.0D, needlat = 55.0D, needDistance = 50.0D;
	public double lng = 37.0D, lat = 55.0D, distance = 50.0D;

	private string lastGeoPointsAnswer = string.Empty;
	/// <summary>
	/// Filled in Start from the device id and sent as device_id with each vote.
	/// </summary>
	public string uuid = string.Empty;

	public PinManager pinManager;

	public bool debugMode = false;

	/// <summary>
	/// Scratch lists rebuilt by readPoints. newPinData holds freshly created pins, oldPinData the
	/// existing pins left unmatched and unreused, and curPinData the final order copied into
	/// pinManager.pinDatas.
	/// </summary>
	List<PinManager.PinData> newPinData = new List<PinManager.PinData>();
	List<PinManager.PinData> oldPinData = new List<PinManager.PinData>();
	List<PinManager.PinData> curPinData = new List<PinManager.PinData>();

	// --------------------------------------



	// Обслуживание WEBSOCKET

	public int currentWebSocketGeoPointId = 158;

	/// <summary>
	/// Point id the current socket was built for. It is -1 until initSocket first runs, so the
	/// first connect always builds a socket.
	/// </summary>
	private int lastWebSocketGeoPointId = -1;

	public WebSocketSharp.WebSocket ws;
	
	/// <summary>
	/// Set by sendVote and by a matching stat update. While it is true, Update closes the socket
	/// once maxTimeToWaitMessageFromServer seconds have passed since waitingMessageStartTime.
	/// </summary>
	bool waitingMessage;
	
	public static string connectedUrl;

	public bool isError;
	public string errorMessage = string.Empty;

	public float maxTimeToWaitMessageFromServer = 5.0F;
	float waitingMessageStartTime;

	/// <summary>
	/// Latest vote counts pushed over the socket, keyed by interaction id. They are written on the
	/// socket thread and read in readPoints, which drops an entry once the REST count matches or
	/// passes it.
	/// </summary>
	public Dictionary<int, int> socketReceivedData = new Dictionary<int, int>();	// interactionId, force(value)
	
	/// <summary>
	/// Set by socket callbacks on the socket's own thread and consumed in Update, so Unity APIs and
	/// events run on the main thread.
	/// </summary>
	bool onSoketCloseFromThread;
	bool onSoketOpenFromThread;

	public UnityEngine.Events.UnityEvent OnSocketClose;
	public UnityEngine.Events.UnityEvent OnSocketError;

	// Данные для отсылки на WEBSOCKET сервер

	public string interactionId;

	//number of votes
	public int votedForce;

	//player's GPS location:
	public float selfLat;
	public float selfLng;

	// --------------------------------------

	public static int freeVotes;

	/// <summary>
	/// Registers the singleton and reads the device id. It grants one free vote only when no
	/// "freeVotes" preference has ever been saved, and parses the Android API level before starting
	/// the move to the user location.
	/// </summary>
	void Start()
	{
		instance = this;
		uuid = SystemInfo.deviceUniqueIdentifier;

		if (!PlayerPrefs.HasKey ("freeVotes"))
		{
			freeVotes = 1;
		}

		string operSystem = SystemInfo.operatingSystem;
		// The OS string is split at '-', and the text after the first dash is cut at the first
		// space, so a string containing "API-23 (x)" yields 23. Without a dash, ANDROID_API keeps
		// its default of 16.
		string[] parameters = operSystem.Split('-');

		Debug.Log (operSystem);

		if (parameters.Length > 1)
		{
			parameters = parameters [1].Split (' ');
			if (!int.TryParse (parameters[0], out ANDROID_API))
			{
				Debug.Log("parameters[1] = " + parameters[1]);
			}
		}

		Debug.Log ("API = " + ANDROID_API);

		// ------------------------------------------------------

		moveToUserLocationSmooth ();
	}

	public void moveToUserLocationSmooth()
	{
		// Any running instance is stopped before restarting, so only one location animation runs.
		// The string-based Stop/StartCoroutine pair lets the stop find the coroutine by name.
		StopCoroutine ("moveToUserLocationLoop");
		StartCoroutine ("moveToUserLocationLoop");
	}

	public static int ANDROID_API = 16;

	/// <summary>
	/// Eases the map onto the device's GPS fix. It quits early when location is disabled, when the
	/// map is inactive, or when the user touches the screen in more than three frames.
	/// </summary>
	public IEnumerator moveToUserLocationLoop()
	{
		Debug.Log ("Переход на местоположение пользователя начинается");

		if (!Input.location.isEnabledByUser)
		{
			Debug.Log ("--moveToUserLocationLoop-- Input.location.isEnabledByUser = false -> exit");
			yield break;
		}

		if (Input.location.status == LocationServiceStatus.Stopped)
		{
			Input.location.Start();
		}

		float t = Time.time;
		// Waits at most three seconds for the service to reach Running. If it never does, the loop
		// below still runs and waits for nonzero coordinates.
		while (Input.location.status != LocationServiceStatus.Running && (Time.time - t) < 3)
		{
			yield return null;
		}

		if (!pinManager.onlineMaps.gameObject.activeInHierarchy)
		{
			Debug.Log ("--moveToUserLocationLoop-- pinManager.onlineMaps.gameObject.activeInHierarchy = false -> exit");
			yield break;
		}

		t = Time.time;
		int touchFrames = 0;
		// Each frame the map moves 10% of the remaining distance toward the fix. A zero latitude
		// or longitude resets the timer, so the loop ends only after two seconds in a row with a
		// usable fix, and with no fix it runs until the user touches.
		while ((Time.time - t) < 2)
		{
			if (Input.location.lastData.longitude != 0 && Input.location.lastData.latitude != 0)
			{
				pinManager.onlineMaps.position = Vector2.Lerp(pinManager.onlineMaps.position, new Vector2 (Input.location.lastData.longitude, Input.location.lastData.latitude), 0.1F);
			}
			else
			{
				t = Time.time;
			}

			if (Input.touchCount > 0)
			{
				// Touch frames need not be consecutive; the fourth frame with any touch ends the
				// animation.
				touchFrames++;
				if (touchFrames > 3)
				{
					Debug.Log ("--moveToUserLocationLoop-- user touches -> exit");
					yield break;
				}
			}
			yield return null;
		}

		if (Input.location.lastData.longitude != 0 && Input.location.lastData.latitude != 0)
		{
			// Snaps exactly onto the fix, since the lerp always leaves a small remainder.
			pinManager.onlineMaps.position = new Vector2 (Input.location.lastData.longitude, Input.location.lastData.latitude);
		}

		Debug.Log ("Переход на местоположение пользователя завершен");
	}



	// Обслуживание HTTP

	public bool geoPointRequestBusy()
	{
		return _geoPointsBusy;
	}

	/// <summary>
	/// Send geopoints request
	/// </summary>
	public void getGeoPoints(double lng, double lat, double distance)
	{
		// The wanted values are always stored. If a request is running, its loop sees them differ
		// from the in-flight values, so calls made during one request collapse into one follow-up
		// request with the latest values.
		this.needlng = lng;
		this.needlat = lat;
		this.needDistance = distance;

		if (!geoPointRequestBusy())
		{
			this.lng = lng;
			this.lat = lat;
			this.distance = distance;
			StartCoroutine("getGeoPointsLoop");
		}
	}

	/// <summary>
	/// Цикл получения геоточек сервером (с корректированием актуального 
	/// состояния по параметрам запроса в процессе работы цикла для исключения
	/// новых запросов)
	/// </summary>
	public IEnumerator getGeoPointsLoop()
	{
		// Forces the first pass even when the wanted and in-flight values already match.
		bool startLoop = true;

		while (needlng != lng || needlat != lat || needDistance != distance || startLoop)
		{
			startLoop = false;
			lng = needlng;
			lat = needlat;
			distance = needDistance;

			_geoPointsBusy = true;
			// Invariant culture keeps '.' as the decimal separator whatever the device locale,
			// giving 37.5 rather than 37,5.
			string url = HTTP_SERVER_URL + "/hdar/apps/5/points/" + lng.ToString(CultureInfo.InvariantCulture) + "/" + lat.ToString(CultureInfo.InvariantCulture) + "/?d=" + distance.ToString(CultureInfo.InvariantCulture);

			Debug.Log ("getGeoPoints " + lng.ToString("F5") + " " + lat.ToString("F5") + " d = " + distance.ToString());

			WWW www = new WWW(url);
			while (!www.isDone)
			{
				yield return null;
			}

			// Cleared as soon as the download ends, before the stats request and the parsing
			// below.
			_geoPointsBusy = false;

			if (string.IsNullOrEmpty(www.error))
			{
				lastGeoPointsAnswer = www.text;

				Debug.Log (www.text);

				JSONNode data = JSON.Parse(lastGeoPointsAnswer);

				// Stats are fetched and merged into data before readPoints reads it. If the stats
				// request fails, the counts stay at their "0" defaults.
				yield return StartCoroutine (loadInteractions (data));

				readPoints (data);

			}
			else
			{
				Debug.Log("getGeoPoints " + www.error);
			}
		}
	}

	/// <summary>
	/// Adds vote fields to every point in json and collects the interaction ids of the two named
	/// candidates, each paired with its point index. It then posts the ids to the stats endpoint
	/// and adds each returned sum_total to the matching point, changing json in place.
	/// </summary>
	public IEnumerator loadInteractions(JSONNode json)
	{
		JSONArray pointsArray = json["results"].AsArray;
		int length = pointsArray.Count;

		List<int[]> donaldInteractions = new List<int[]>();
		List<int[]> hillaryInteractions = new List<int[]>();

		for (int i = 0; i < length; i++)
		{
			// Defaults are stored as strings, so later AsInt reads give 0 for points with no
			// matching interaction or no stats.
			pointsArray[i].Add("donaldVotes", "0");
			pointsArray[i].Add("hillaryVotes", "0");
			pointsArray[i].Add("totalVotes", "0");
			pointsArray[i].Add("donaldInteractionId", "0");
			pointsArray[i].Add("hillaryInteractionId", "0");
		}

		for (int i = 0; i < length; i++)
		{
			JSONArray targetsArray = pointsArray[i]["targets"].AsArray;
			int Jlength = targetsArray.Count;

			for (int j = 0; j < Jlength; j++)
			{
				JSONArray interactionsArray = targetsArray[j]["interactions"].AsArray;
				int kLength = interactionsArray.Count;

				for (int k = 0; k < kLength; k++)
				{
					// Names are matched exactly. If a point has several matches, only the last id
					// is kept in its field, but every id goes into the list.
					if (interactionsArray[k]["name"].Value == "Donald Trump")
					{
						donaldInteractions.Add(new int[] { interactionsArray[k]["id"].AsInt, i});		// id, point id
						pointsArray[i]["donaldInteractionId"] = interactionsArray[k]["id"].Value;
					}
					else if (interactionsArray[k]["name"].Value == "Hillary Clinton")
					{
						hillaryInteractions.Add(new int[] { interactionsArray[k]["id"].AsInt, i});		// id, point id
						pointsArray[i]["hillaryInteractionId"] = interactionsArray[k]["id"].Value;
					}
				}
			}
		}

		string url = HTTP_SERVER_URL + "/hdar/points/stats/";
		WWWForm form = new WWWForm();
		// Only the form's header dictionary is used; the body below is raw UTF-8 JSON, not form
		// data.
		Dictionary<string, string> headers = form.headers;
        headers["Content-Type"] = "application/json";

		length = donaldInteractions.Count;
		// First-list ids 3 and 7 with second-list id 4 build {"interaction_id": [3, 7, 4]}. The
		// second loop omits the leading comma only when the first list is empty.
		string data = "{\"interaction_id\": [";
		for (int i = 0; i < donaldInteractions.Count; i++)
		{
			data += (i == 0 ? string.Empty : ", ") + donaldInteractions [i] [0];
		}
		for (int i = 0; i < hillaryInteractions.Count; i++)
		{
			data += (i == 0 && length == 0 ? string.Empty : ", ") + hillaryInteractions[i] [0];
		}
		data += "]}";

		WWW www = new WWW(url, System.Text.Encoding.UTF8.GetBytes(data),  headers);

		while (!www.isDone)
		{
			yield return null;
		}
		
		if (string.IsNullOrEmpty(www.error))
		{
			JSONNode indata = JSON.Parse(www.text);
			JSONArray interactionsArrayAnswer = indata["results"].AsArray;

			int dLength = donaldInteractions.Count;
			int hLength = hillaryInteractions.Count;
			int pointIndex = 0;

			// Each result's sum_total is added to the signed vote field of the point owning that
			// interaction, while totalVotes adds its absolute value. For example, sums of -2 and 5
			// on one point give votes -2 and 5 and a total of 7.
			for (int i = 0; i < interactionsArrayAnswer.Count; i++)
			{
				int interactionId = interactionsArrayAnswer [i] ["interaction"].AsInt;
				for (int j = 0; j < dLength; j++)
				{
					if (donaldInteractions [j] [0] == interactionId)
					{
						pointIndex = donaldInteractions [j] [1];
						pointsArray [pointIndex] ["donaldVotes"] =
							(pointsArray [pointIndex] ["donaldVotes"].AsInt + 
							 interactionsArrayAnswer [i] ["sum_total"].AsInt).ToString ();
						pointsArray [pointIndex] ["totalVotes"] =
							(pointsArray [pointIndex] ["totalVotes"].AsInt +
							 Mathf.Abs(interactionsArrayAnswer [i] ["sum_total"].AsInt)).ToString ();
						break;
					}
				}

				for (int j = 0; j < hLength; j++)
				{
					if (hillaryInteractions [j] [0] == interactionId)
					{
						pointIndex = hillaryInteractions [j] [1];
						pointsArray [pointIndex] ["hillaryVotes"] =
						    (pointsArray [pointIndex] ["hillaryVotes"].AsInt +
							 interactionsArrayAnswer [i] ["sum_total"].AsInt).ToString ();
						pointsArray [pointIndex] ["totalVotes"] =
							(pointsArray [pointIndex] ["totalVotes"].AsInt +
							 Mathf.Abs(interactionsArrayAnswer [i] ["sum_total"].AsInt)).ToString ();
						break;
					}
				}
			}
		}
		else
		{
			Debug.Log ("get interactions error " + www.error);
		}
	}

	/// <summary>
	/// Полный разбор и применение точек
	/// </summary>
	/// <param name="pointsData">JSON-string with pins data</param>
	private void readPoints(ref string pointsData)
	{
		// This overload parses raw JSON text. The node overload below does not check pinManager
		// itself.
		if (pinManager == null)
		{
			return;
		}
		
		JSONNode data = JSON.Parse(pointsData);

		readPoints (data);
	}


	/// <summary>
	/// Параметрический разбор и применение точек
	/// </summary>
	private void readPoints(JSONNode data)
	{
		// Pins whose id comes back are updated in place, leftover old pin objects are reused for
		// unseen ids, and only the rest get new objects. With old ids {1,2,3} and results
		// {2,4,5,6}, pin 2 is updated, the objects of 1 and 3 become 4 and 5, pin 6 is created,
		// and pinDatas ends as [2,4,5,6].
		JSONArray pointsArray = data["results"].AsArray;
		int length = pointsArray.Count;

		int jLength = pinManager.pinDatas.Length;		// текущий размер массива

		uint id = 0;
		bool newPoint = true;

		newPinData.Clear ();
		oldPinData.Clear ();
		curPinData.Clear ();

		oldPinData.AddRange (pinManager.pinDatas);		// предварительно записываем все старые данные

		List <int> newPinDataIndexes = new List<int> ();

		for (int i = 0; i < length; i++)
		{
			id = (uint)pointsArray[i]["id"].AsInt;

			newPoint = true;
			for (int j = 0; j < jLength; j++)
			{
				if (pinManager.pinDatas[j].id == id)	// обновлённая точка такая же как и в локальном хранилище данных
				{
					// Location y is latitude and x is longitude. The name of a matched pin is not
					// refreshed.
					pinManager.pinDatas[j].lat = pointsArray[i]["location"]["y"].AsDouble;
					pinManager.pinDatas[j].lng = pointsArray[i]["location"]["x"].AsDouble;
					
					pinManager.pinDatas[j].hillaryVotes = pointsArray[i]["hillaryVotes"].AsInt;
					pinManager.pinDatas[j].donaldVotes = pointsArray[i]["donaldVotes"].AsInt;
					pinManager.pinDatas[j].totalVotes = pointsArray[i]["totalVotes"].AsInt;
					
					pinManager.pinDatas[j].donaldInteractionId = pointsArray[i]["donaldInteractionId"].AsInt;
					pinManager.pinDatas[j].hillaryInteractionId = pointsArray[i]["hillaryInteractionId"].AsInt;
					
					newPoint = false;

					// Moves the matched pin from the old list to the current one, so whatever
					// remains in oldPinData has no id in the results.
					oldPinData.Remove (pinManager.pinDatas[j]);	// удаляем точки которые не изменились
					curPinData.Add (pinManager.pinDatas[j]);
					break;
				}
			}

			if (newPoint)
			{
				newPinDataIndexes.Add(i);
			}	
		}

		// заменяем устаревшие в pinManager.pinDatas точки на новые из oldPinData ...

		int newPointIndex = 0;
		int oldPointIndex = 0;

		for (int i = 0; i < newPinDataIndexes.Count; i++)
		{
			if (oldPinData.Count == 0)				// если старых точек не осталось, выходим
			{
				break;
			}

			// Counts the reused objects; the block below creates objects only for new points from
			// this index on.
			oldPointIndex++;

			newPointIndex = newPinDataIndexes[i];

			// Assigning through the list indexer compiles only for a class, so the same object
			// that pinDatas holds is rewritten in place.
			oldPinData[0].id = (uint)pointsArray[newPointIndex]["id"].AsInt;
			oldPinData[0].name = pointsArray[newPointIndex]["name"].Value;
			oldPinData[0].lat = pointsArray[newPointIndex]["location"]["y"].AsDouble;
			oldPinData[0].lng = pointsArray[newPointIndex]["location"]["x"].AsDouble;
			
			oldPinData[0].donaldInteractionId = pointsArray[newPointIndex]["donaldInteractionId"].AsInt;
			oldPinData[0].hillaryInteractionId = pointsArray[newPointIndex]["hillaryInteractionId"].AsInt;
			oldPinData[0].hillaryVotes = pointsArray[newPointIndex]["hillaryVotes"].AsInt;
			oldPinData[0].donaldVotes = pointsArray[newPointIndex]["donaldVotes"].AsInt;
			oldPinData[0].totalVotes = pointsArray[newPointIndex]["totalVotes"].AsInt;

			curPinData.Add (oldPinData[0]);
			oldPinData.RemoveAt (0);
		}

		// ... и добавляем полученные точки для которых не оказалось мест замены

		if (newPinDataIndexes.Count > oldPointIndex)
		{
			int n = 0;
			for (int i = oldPointIndex; i < newPinDataIndexes.Count; i++)
			{
				newPointIndex = newPinDataIndexes[i];
				newPinData.Add(new PinManager.PinData()
				               {							
					id = (uint)pointsArray[newPointIndex]["id"].AsInt,
					name = pointsArray[newPointIndex]["name"].Value,
					lat = pointsArray[newPointIndex]["location"]["y"].AsDouble,
					lng = pointsArray[newPointIndex]["location"]["x"].AsDouble,
					
					donaldInteractionId = pointsArray[newPointIndex]["donaldInteractionId"].AsInt,
					hillaryInteractionId = pointsArray[newPointIndex]["hillaryInteractionId"].AsInt,
					hillaryVotes = pointsArray[newPointIndex]["hillaryVotes"].AsInt,
					donaldVotes = pointsArray[newPointIndex]["donaldVotes"].AsInt,
					totalVotes = pointsArray[newPointIndex]["totalVotes"].AsInt
				});

				curPinData.Add(newPinData[n]);
				n++;
			}
		}




		// После полного разбора полученных точек, структуры хранения данных точек синхронизированы.
		// Приводим длину массива pinManager.pinDatas к числу полученных точек.


		Array.Resize<PinManager.PinData> (ref pinManager.pinDatas, length);

		int key = 0;
		int val = 0;
		
		for (int i = 0; i < curPinData.Count; i++)
		{
			pinManager.pinDatas[i] = curPinData[i];

			key = pinManager.pinDatas[i].donaldInteractionId;
			val = (int)pinManager.pinDatas[i].donaldVotes;

			// A socket count above the REST count wins, and totalVotes grows by the difference:
			// REST 10 with total 15 and socket 12 gives 12 and 17. Once REST reaches or passes the
			// socket count, the entry is dropped.
			if (socketReceivedData.ContainsKey (key))
			{
				Debug.Log ("Имеются сокетные данные (interactionId = " + key + ") по Дональду = " + socketReceivedData [key] +
				           ", которые актуальнее данных с rest сервера (" + pinManager.pinDatas [i].donaldVotes + ")");
				if (socketReceivedData[key] > val)
				{
					pinManager.pinDatas [i].totalVotes = pinManager.pinDatas [i].totalVotes + socketReceivedData [key] - val;
					pinManager.pinDatas [i].donaldVotes = socketReceivedData [key];
				}
				else
				{
					socketReceivedData.Remove(key);
				}
			}
			
			key = pinManager.pinDatas[i].hillaryInteractionId;
			val = (int)pinManager.pinDatas[i].hillaryVotes;
			
			if (socketReceivedData.ContainsKey (key))
			{
				Debug.Log ("Имеются сокетные данные (interactionId = " + key + ") по Хиллари = " + socketReceivedData [key] +
				           ", которые актуальнее данных с rest сервера (" + pinManager.pinDatas [i].hillaryVotes + ")");
				if (socketReceivedData[key] > val)
				{
					pinManager.pinDatas [i].totalVotes = pinManager.pinDatas [i].totalVotes + socketReceivedData [key] - val;
					pinManager.pinDatas [i].hillaryVotes = socketReceivedData [key];
				}
				else
				{
					socketReceivedData.Remove(key);
				}
			}
		}

		// После этого вызывается инициализация точек пинов. PinManager сам уберёт лишние
		// и добавит добавленные.

		pinManager.initPins (newPinData, oldPinData);
	}

	// Обслуживание WEBSOCKET СЕРВЕРА

	// Настройка соединения

	public void setCurrentGeoPointId(int pointId)
	{
		currentWebSocketGeoPointId = pointId;
	}

	public void initSocket()
	{
		// Uses the id last stored by setCurrentGeoPointId or by an earlier initSocket.
		initSocket (currentWebSocketGeoPointId);
	}

	public void initSocket(int pointId)
	{
		// Builds a socket for one point without opening it. It does nothing while free votes
		// remain, since connectWebSocket spends those without a connection.
		if (freeVotes > 0)
		{
			Debug.Log ("initSocket with (freeVote > 0) -> scip socket initializing");
			return;
		}

		if (ws != null)
		{
			((IDisposable)ws).Dispose();
		}

		isError = false;

		currentWebSocketGeoPointId = pointId;
		// Recorded so connectWebSocket and the debug panel can tell when the point id has changed
		// and a new socket is needed.
		lastWebSocketGeoPointId = currentWebSocketGeoPointId;

		string url = WS_SERVER_URL + "/realtime/clients/universal_event/" + currentWebSocketGeoPointId;

		// The GPS fix is captured when the socket is built, and sendVote sends these values even
		// if the device moves later.
		selfLat = Input.location.lastData.latitude;
		selfLng = Input.location.lastData.longitude;

		connectedUrl = url;

		ws = new WebSocketSharp.WebSocket(url);

		// Handlers run on the socket's thread, so they only set flags and fields that Update or
		// readPoints pick up.
		ws.OnOpen += (sender, e) =>
		{
			Debug.Log("Вэбсокет открыл соединение с сервером ..." + url.Substring(url.Length - Mathf.Min(url.Length, 15), Mathf.Min(url.Length, 15)));
			onSoketOpenFromThread = true;
		};
		
		ws.OnMessage += (sender, e) =>
		{
			if (e.IsText)
			{
				Debug.Log ("Вэбсокет получил сообщение\n" + e.Data);

				JSONNode node = JSON.Parse(e.Data);

				// Only a stat.update whose values contain a key equal to interactionId is stored,
				// with its first array element as the count. Setting the start time to 0 makes
				// Update close the socket on its next frame, once game time exceeds
				// maxTimeToWaitMessageFromServer.
				if (node["action"].Value.Equals("stat.update"))
				{
					foreach (KeyValuePair<string, JSONNode> pair in node["values"].AsObject.m_Dict)
					{
						if (interactionId == pair.Key)
						{
							if (socketReceivedData.ContainsKey (int.Parse(pair.Key)))
							{
								socketReceivedData[int.Parse(pair.Key)] = pair.Value.AsArray[0].AsInt;
							}
							else
							{
								socketReceivedData.Add (int.Parse(pair.Key), pair.Value.AsArray[0].AsInt);
							}
							waitingMessageStartTime = 0;
							waitingMessage = true;
						}
					}
				}
			}
			
			if (e.IsBinary)
			{
				Debug.Log ("OnMessage BINARY");
			}
		};
		
		ws.OnError += (sender, e) =>
		{
			// Decides in Update whether the later close raises OnSocketError instead of
			// OnSocketClose.
			isError = true;
			errorMessage = e.Message;
			Debug.Log("Вэбсокет вернул ошибку " + e.Message + " " + url);
		};
		
		ws.OnClose += (sender, e) =>
		{
			Debug.Log("Вэбсокет закрыл соединение");

			onSoketCloseFromThread = true;
		};
	}

	// Передача данных и их получение

	void Update()
	{
		// Sends the vote on the main thread once the socket reports open.
		if (onSoketOpenFromThread)
		{
			onSoketOpenFromThread = false;
			sendVote();
		}

		if (waitingMessage)
		{
			// Times out both a wait after sendVote and, through the zeroed start time, a received
			// stat update.
			if ((Time.time - waitingMessageStartTime) > maxTimeToWaitMessageFromServer)
			{
				waitingMessage = false;
				closeWebSocket();
			}
		}

		if (onSoketCloseFromThread)
		{
			onSoketCloseFromThread = false;
			// The socket is forgotten so the next connect builds a new one. Exactly one of the two
			// events fires, chosen by isError.
			ws = null;

			if (!isError)
			{
				if (OnSocketClose != null)
				{
					OnSocketClose.Invoke();
				}
			}
			else
			{
				if (OnSocketError != null)
				{
					OnSocketError.Invoke();
				}
			}
		}
	}
	
	/// <summary>
	/// Актуальный LastWebSocketGeoPointId с которым запущен сокет
	/// </summary>
	/// <returns>The last web socket geo point identifier.</returns>
	public int getLastWebSocketGeoPointId()
	{
		return lastWebSocketGeoPointId;
	}
	 
	//method to reduce the number of free votes by 1
	public void losingOneFreeVote()
	{
		// The count never goes below zero. The new value is saved, so a later Start finds the key
		// and grants no new free vote.
		freeVotes = Mathf.Max(0, freeVotes - 1);
		PlayerPrefs.SetInt ("freeVotes", freeVotes);
		if (freeVotes == 0)
		{
			Debug.Log("Free votes expired");
		}
	}

	public void connectWebSocket()
	{
		// Cleared so an error from an earlier socket does not turn this close into OnSocketError.
		isError = false;
		// With free votes left, one is spent and OnSocketClose fires at once with no network
		// traffic, so listeners see the same completion as after a real vote. Otherwise a socket
		// is built when none exists or the point changed, and then connected.
		if (freeVotes > 0)
		{
			losingOneFreeVote ();

			if (OnSocketClose != null)
			{
				OnSocketClose.Invoke();
			}
		}
		else
		{
			if (ws == null || lastWebSocketGeoPointId != currentWebSocketGeoPointId)
			{
				initSocket();
			}
			
			ws.Connect();
		}
	}

	/// <summary>
	/// Sends one interaction.update message over the socket and starts the reply timeout.
	/// </summary>
	public void sendVote()
	{
		if (ws == null)
		{
			Debug.Log ("sendVote ws == null initSocket again");
			initSocket();
		}
		
		string action = "interaction.update";
		string interactionIds = interactionId;

		int value = votedForce;
		string deviceId = uuid;
		float lat = selfLat;
		float lon = selfLng;

		// interactionId is inserted unquoted inside the brackets, so it must already be JSON
		// number text. For example, "42", force 3 and a fix of 55.75, 37.62 give [42], 3, 55.75
		// and 37.62 in their fields.
		string send = "{\"action\": \"" + action + "\","
			+ "\"interaction_id\": [" + interactionIds + "],"
				+ "\"value\": " + value + ","
					+ "\"device_id\": \"" + deviceId + "\","
					+ "\"lat\": " + lat.ToString(CultureInfo.InvariantCulture) + ","
					+ "\"lon\": " + lon.ToString(CultureInfo.InvariantCulture) + "}";
		
		Debug.Log ("Вэбсокет отослал данные:\n" + send);
		waitingMessage = true;
		waitingMessageStartTime = Time.time;
		
		ws.Send(send);
	}

	public void closeWebSocket()
	{
		if (ws == null)
		{
			return;
		}

		// ws is cleared here; the OnClose flag clears it again in Update and raises the close
		// events.
		ws.Close();
		
		ws = null;
	}

	/// <summary>
	/// Set when the app is paused; gotoExtAppLoop uses it to tell whether the launched app took the
	/// foreground.
	/// </summary>
	bool leftApp;

	void OnApplicationPause(bool value)
	{
		if (value)
		{
			leftApp = true;
		}
		else
		{
			// On resume, the map is moved back onto the user's location.
			moveToUserLocationSmooth();
		}
	}

	public void gotoExtAppDelayed(int sec)
	{
		// Invoke calls gotoExtApp by name after sec seconds.
		Invoke ("gotoExtApp", sec);
	}

	public void gotoExtApp()
	{
		StopCoroutine ("gotoExtAppLoop");
		StartCoroutine ("gotoExtAppLoop");
	}

	/// <summary>
	/// Tries the installed app first. It falls back to the store's market URI after 0.1 s, then to
	/// the store web page after another second, and stops at the first step after which the app was
	/// paused.
	/// </summary>
	public IEnumerator gotoExtAppLoop()
	{
		leftApp = false;
		// Any exception from the launch attempt is logged, and the store fallbacks still run.
		try
		{
			openAndroidUrl ("com.example.pollapp");
		}
		catch (Exception e)
		{
			Debug.Log(e.Message);
		}

		yield return new WaitForSeconds (0.1F);

		if (!leftApp)
		{
			Application.OpenURL ("market://details?id=com.example.pollapp");

			yield return new WaitForSeconds (1F);

			if (!leftApp)
			{
				Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.pollapp");
				yield return new WaitForSeconds (1F);
			}
			else
			{
				leftApp = false;
			}
		}
		else
		{
			leftApp = false;
		}

		yield break;
	}

	private void openAndroidUrl(string applicationId)
	{
		using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass(@"com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject pm = obj_Activity.Call<AndroidJavaObject>("getPackageManager");
			// Asks the package manager for the package's launch intent and starts it from the
			// current activity; the Java proxies are disposed afterwards.
			AndroidJavaObject intent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage", new AndroidJavaObject("java.lang.String", applicationId));

			obj_Activity.Call("startActivity", intent);

			obj_Activity.Dispose();
			pm.Dispose();
			intent.Dispose();
		}
	}
}
