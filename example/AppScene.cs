// The app's scene, built in code: the objects, components, serialized fields and event wiring that
// Unity's scene file would hold. Prefabs are kept under an inactive holder, as assets the scene never
// runs. Everything is built inactive, then Load activates it as a scene load does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the app's whole object tree in code and keeps handles to the main components. BuildScene
/// creates four roots (camera, map, canvas and an app object) plus a Prefabs holder that is not a
/// root. It hangs the map screen, AR screen, debug panel and onboarding pages off the canvas, then
/// fills each component's fields and adds button and event listeners. Every object goes through
/// Make, which records it by name in objects, so a driver can reach it later through the indexer or
/// Get. Load hands roots to EngineHost and needs Build first, because roots stays null until
/// BuildScene fills it.
/// </summary>
public class AppScene
{
    /// <summary>
    /// Every object Make creates, keyed by its name. A second object with the same name replaces
    /// the first entry, and the indexer and Get throw KeyNotFoundException for a name that was
    /// never made.
    /// </summary>
    public readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// The four objects passed to EngineHost.LoadScene. The Prefabs holder is left out, so loading
    /// never activates it or the templates under it.
    /// </summary>
    public GameObject[] roots;
    public RectTransform canvas;
    public OnlineMaps map;
    public Main main;
    public WebProtocol webProtocol;
    public PinManager pinManager;
    public MapUIController mapUI;
    public RouteController routeController;
    public CandidatesManager candidatesManager;
    public CameraController cameraController;
    public PinManagerTransform pinManagerTransform;
    public ScreenAnimatorController arScreen;

    /// <summary>The canvas is 1920 high and shows the 1024 pixels of the tileset.</summary>
    const float MapScale = 1920f / 1024f;

    /// <summary>The Android API level goes into SystemInfo.operatingSystem; dataPath is persistentDataPath.</summary>
    public static void SetPhone(int api, string dataPath)
    {
        // With api 24 this gives "Android OS 7.0 / API-24 (NRD90M)". Only the API number changes;
        // the rest of the text is fixed.
        EngineHost.operatingSystem = "Android OS 7.0 / API-" + api + " (NRD90M)";
        // A null path leaves EngineHost's current persistentDataPath as it is.
        if (dataPath != null) EngineHost.persistentDataPath = dataPath;
    }

    public GameObject this[string name] { get { return objects[name]; } }

    /// <summary>
    /// Throws if the name is unknown. Gives null through GetComponent when the object lacks a T.
    /// </summary>
    public T Get<T>(string name) { return objects[name].GetComponent<T>(); }

    public void Load() { EngineHost.LoadScene(roots); }

    /// <summary>A root is made inactive and a child is parented before its components come, so no script wakes while the scene is built.</summary>
    GameObject Make(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        else go.SetActive(false);
        foreach (Type type in types) go.AddComponent(type);
        objects[name] = go;
        return go;
    }

    /// <summary>
    /// Makes a UI object placed relative to its parent by anchoredPosition, sized w by h through
    /// sizeDelta.
    /// </summary>
    GameObject UI(string name, Transform parent, float x, float y, float w, float h, params Type[] types)
    {
        var list = new List<Type>(types);
        // RectTransform goes first so it is added before the UI components that follow. The cast
        // two lines down depends on the transform being a RectTransform.
        list.Insert(0, typeof(RectTransform));
        GameObject go = Make(name, parent, list.ToArray());
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(w, h);
        return go;
    }

    /// <summary>
    /// Every label gets the same 400 by 60 box, whatever its text.
    /// </summary>
    Text Label(string name, Transform parent, float x, float y, string text)
    {
        Text label = UI(name, parent, x, y, 400, 60, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    Image Picture(string name, Transform parent, float x, float y, float size, Color color)
    {
        Image image = UI(name, parent, x, y, size, size, typeof(Image)).GetComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>
    /// The button is 160 by 100, with an Image added before the Button. The listeners are added in
    /// the order given, and onClick calls them in that order, so the sequences on MapButton and
    /// ArButton run step by step.
    /// </summary>
    Button ButtonAt(string name, Transform parent, float x, float y, params UnityAction[] onClick)
    {
        Button button = UI(name, parent, x, y, 160, 100, typeof(Image), typeof(Button)).GetComponent<Button>();
        foreach (UnityAction call in onClick) button.onClick.AddListener(call);
        return button;
    }

    Slider SliderAt(string name, Transform parent, float x, float y, float max, float value)
    {
        Slider slider = UI(name, parent, x, y, 600, 40, typeof(Slider)).GetComponent<Slider>();
        slider.maxValue = max;
        slider.value = value;
        return slider;
    }

    /// <summary>
    /// A full-canvas page set with one full-size Image page per name. pages keeps the order of the
    /// names, so pages[0] is the first name given.
    /// </summary>
    CustomSlider Pages(string name, Transform parent, bool mainSlider, bool useExitPage, params string[] pages)
    {
        GameObject go = UI(name, parent, 0, 0, 1080, 1920, typeof(CanvasGroup), typeof(CustomSlider));
        // Make deactivates only roots, so this child set must be hidden here. It stays hidden
        // until something activates it.
        go.SetActive(false);
        var slider = go.GetComponent<CustomSlider>();
        slider.canvas = canvas;
        slider.mainSlider = mainSlider;
        slider.useExitPage = useExitPage;
        slider.pages = Array.ConvertAll(pages, page => (RectTransform)UI(page, go.transform, 0, 0, 1080, 1920, typeof(Image)).transform);
        return slider;
    }

    /// <summary>
    /// One sprite per name, in the order given. Callers depend on that order: Candidate shows
    /// emotions[1], the second name.
    /// </summary>
    static Sprite[] Sprites(params string[] names)
    {
        return Array.ConvertAll(names, n => new Sprite(n));
    }

    public static AppScene Build()
    {
        var scene = new AppScene();
        scene.BuildScene();
        return scene;
    }

    void BuildScene()
    {
        // The camera sits at z -10 and is set as Camera.main directly. The same camera later goes
        // to main and to DraggableTarget.
        GameObject cameraObject = Make("Main Camera", null, typeof(Camera));
        cameraObject.transform.localPosition = new Vector3(0, 0, -10);
        var mainCamera = cameraObject.GetComponent<Camera>();
        Camera.main = mainCamera;

        GameObject mapObject = Make("Map", null, typeof(OnlineMaps), typeof(OnlineMapsTileSetControl));
        map = mapObject.GetComponent<OnlineMaps>();
        // A 1024 by 1024 tileset at zoom 15. The 1024 is the same figure that MapScale divides by.
        map.tilesetSize = new Vector2(1024, 1024);
        map.position = new Vector2(37.6173f, 55.7558f);
        map.zoom = 15;

        // The canvas is a root, placed at (540, 960), half of its 1080 by 1920 size. It carries
        // the EventSystem.
        GameObject canvasObject = UI("Canvas", null, 540, 960, 1080, 1920, typeof(EventSystem));
        canvas = (RectTransform)canvasObject.transform;
        Transform prefabs = Make("Prefabs", null).transform;
        // Main, WebProtocol, CandidatesManager and RouteController share one root object. All four
        // are wired to each other further down.
        GameObject app = Make("App", null, typeof(Main), typeof(WebProtocol), typeof(CandidatesManager), typeof(RouteController));
        roots = new[] { cameraObject, mapObject, canvasObject, app };

        main = app.GetComponent<Main>();
        webProtocol = app.GetComponent<WebProtocol>();
        candidatesManager = app.GetComponent<CandidatesManager>();
        routeController = app.GetComponent<RouteController>();

        // Map screen
        GameObject mapUIObject = UI("MapUI", canvas, 0, 0, 1080, 1920, typeof(MapUIController), typeof(ShakeController), typeof(AudioSource));
        // MapUI is a child, so Make leaves it active and it is switched off here. main.mapUI
        // receives this object further down.
        mapUIObject.SetActive(false);
        Transform ui = mapUIObject.transform;
        mapUI = mapUIObject.GetComponent<MapUIController>();

        GameObject pinsView = UI("PinsView", ui, 0, 0, 1080, 1920, typeof(PinManagerTransform));
        // The pins layer is pushed to z 720 within MapUI.
        pinsView.transform.localPosition = new Vector3(0, 0, 720);
        pinManagerTransform = pinsView.GetComponent<PinManagerTransform>();
        // ArButton switches this component on and MapButton switches it off again, so it only runs
        // while the AR screen is in use.
        pinManagerTransform.enabled = false;
        GameObject pins = UI("Pins", pinsView.transform, 0, 0, 1080, 1920, typeof(PinManager), typeof(AudioSource));
        pins.SetActive(false);
        pinManager = pins.GetComponent<PinManager>();
        // ArCandidates has only a RectTransform. It is the shared target that PinManagerTransform,
        // ArAddController and DraggableTarget all point at.
        GameObject arCandidates = UI("ArCandidates", pinsView.transform, 0, 0, 300, 300);
        // HiddenPins is inactive and becomes pinManager.inactivePinsContainer.
        GameObject hiddenPins = UI("HiddenPins", ui, 0, 0, 1080, 1920);
        hiddenPins.SetActive(false);

        GameObject selfPinObject = UI("SelfPin", pins.transform, 0, 0, 60, 60, typeof(Image), typeof(SelfPinTransform));
        var selfPin = selfPinObject.GetComponent<SelfPinTransform>();
        selfPin.rectTransform = (RectTransform)selfPinObject.transform;
        selfPin.manager = pinManager;
        selfPin.map = map;
        selfPin.selfPin = selfPin;
        // The radius disc (80) and direction mark (40) are children of the self pin, so they move
        // with it.
        selfPin.radiusRect = Picture("Radius", selfPinObject.transform, 0, 0, 80, new Color(0, 0.5f, 1, 0.2f)).rectTransform;
        selfPin.directionRect = Picture("Direction", selfPinObject.transform, 0, 0, 40, Color.blue).rectTransform;

        // The route is built in tileset pixels; its view scales them to the canvas as the pins are.
        GameObject routeView = UI("RouteView", ui, 0, 0, 10, 10);
        routeView.transform.localScale = Vector3.one * MapScale;
        // Route and RoutePreview sit under the scaled RouteView, so their tileset-pixel lines are
        // drawn 1.875 times larger. Both use the same edge and line prefabs, set near the end.
        LineConstructor route = UI("Route", routeView.transform, 0, 0, 10, 10, typeof(LineConstructor)).GetComponent<LineConstructor>();
        LineConstructor routePreview = UI("RoutePreview", routeView.transform, 0, 0, 10, 10, typeof(LineConstructor)).GetComponent<LineConstructor>();

        // The same place-name label is handed to mapUI here and to pinManager further down.
        Text placeName = Label("PlaceName", ui, 0, 860, "");
        GameObject freeVote = UI("FreeVote", ui, 0, 760, 500, 80, typeof(Image));
        mapUI.freeVoteOnject = freeVote;
        mapUI.freeVoteText = Label("FreeVoteText", freeVote.transform, 0, 0, "");
        mapUI.placeNameUI = placeName;
        mapUI.shakeController = mapUIObject.GetComponent<ShakeController>();

        // The vote-power slider runs up to 10 and starts at 5. Its SliderPowerController is shared
        // by mapUI, the self pin and the vote button.
        Slider votePower = SliderAt("VotePower", ui, 0, -700, 10, 5);
        var power = votePower.gameObject.AddComponent<SliderPowerController>();
        power.slider = votePower;
        power.shakeController = mapUI.shakeController;
        mapUI.sliderVibes = power;
        selfPin.votepowerSlider = power;

        GameObject selfyLogo = UI("SelfyLogo", ui, 400, 800, 200, 200, typeof(Image), typeof(SelfyLogoController));
        var logo = selfyLogo.GetComponent<SelfyLogoController>();
        logo.background = selfyLogo.GetComponent<Image>();
        logo.trumpColor = new Color(0.86f, 0.1f, 0.1f, 1);
        logo.hillaryColor = new Color(0.0f, 0.34f, 0.72f, 1);
        logo.valueText = Label("SelfyValue", selfyLogo.transform, 0, -60, "");
        logo.finger = Picture("SelfyFinger", selfyLogo.transform, 0, 20, 60, Color.white).rectTransform;
        // The power controller gets the logo, so the slider can drive the logo's text and finger.
        power.selfyLogo = logo;

        GameObject candidates = UI("Candidates", ui, 0, -400, 600, 400, typeof(DonaldHillaryScaler));
        var scaler = candidates.GetComponent<DonaldHillaryScaler>();
        // The out arguments write each candidate's vote label straight into the scaler's fields.
        CandidateEmotionController donald = Candidate("Donald", candidates.transform, -125, out scaler.donaldVotesTextValue);
        CandidateEmotionController hillary = Candidate("Hillary", candidates.transform, 125, out scaler.hillaryVotesTextValue);
        scaler.donald = donald.image.rectTransform;
        scaler.hillary = hillary.image.rectTransform;
        // The order here is index 0 for donald and index 1 for hillary. This matches
        // setCandidate(0) and setCandidate(1) on the two candidate buttons.
        candidatesManager.candidates = new[] { donald, hillary };

        // Pin details
        CustomSlider pinInfo = Pages("PinInfo", ui, false, false, "PinInfoPage");
        Transform infoPage = pinInfo.pages[0];
        pinManager.pinInfo = pinInfo;
        pinManager.pinInfoName = Label("PinInfoName", infoPage, 0, 400, "");
        pinManager.pinInfoDonald = SliderAt("PinInfoDonald", infoPage, 0, 200, 1, 0);
        pinManager.pinInfoDonaldText = Label("PinInfoDonaldText", pinManager.pinInfoDonald.transform, 0, 0, "");
        pinManager.pinInfoHillary = SliderAt("PinInfoHillary", infoPage, 0, 100, 1, 0);
        pinManager.pinInfoHillaryText = Label("PinInfoHillaryText", pinManager.pinInfoHillary.transform, 0, 0, "");
        pinManager.pinInfoDescription = Label("PinInfoDescription", infoPage, 0, 0, "");
        // The back button also gets BackButtonAndroidController.
        ButtonAt("BackButton", infoPage, -440, 860, pinInfo.hide).gameObject.AddComponent<BackButtonAndroidController>();

        mapUI.messageToVibes = Pages("VibesMessage", ui, false, false, "VibesMessagePage");
        Label("VibesMessageText", mapUI.messageToVibes.pages[0], 0, 0, "Stronger vibes reach further");

        // The screenshot preview's RawImage goes to main, which is also the target of the
        // screenshot and share buttons.
        GameObject screenshot = UI("Screenshot", ui, -400, 700, 200, 350, typeof(RawImage));

        // Augmented reality screen
        GameObject ar = UI("AR", canvas, 0, 0, 1080, 1920, typeof(Animator), typeof(ScreenAnimatorController), typeof(AnimatorEventHandler), typeof(MoveController), typeof(DraggableTarget));
        ar.SetActive(false);
        arScreen = ar.GetComponent<ScreenAnimatorController>();
        GameObject cameraView = UI("CameraView", ar.transform, 0, 0, 1080, 1920, typeof(RawImage), typeof(Animator), typeof(CameraController));
        cameraController = cameraView.GetComponent<CameraController>();
        cameraController.canvas = canvas;
        cameraController.animatorTV = cameraView.GetComponent<Animator>();
        cameraController.nextCameraButton = ButtonAt("NextCameraButton", ar.transform, 400, 860, cameraController.nextCamera);
        var handler = ar.GetComponent<AnimatorEventHandler>();
        // The AR object's AnimatorEventHandler passes its on and off events to the camera view's
        // tvOn and tvOff.
        handler.OnOn.AddListener(cameraController.tvOn);
        handler.OnOff.AddListener(cameraController.tvOff);

        GameObject sensorError = UI("SensorError", ar.transform, 0, 0, 900, 400, typeof(Image));
        // The sensor-error window starts hidden and is handed to PinManagerTransform.
        sensorError.SetActive(false);
        pinManagerTransform.errorMessageWindow = sensorError;
        pinManagerTransform.errorMessageText = Label("SensorErrorText", sensorError.transform, 0, 0, "");
        pinManagerTransform.arCandidates = arCandidates.transform;
        // The CanvasGroup is added after creation, so the whole pins layer can be faded as one
        // group.
        pinManagerTransform.fadeGroup = pinsView.AddComponent<CanvasGroup>();

        GameObject arArrow = UI("ArArrow", ar.transform, 0, -800, 120, 120, typeof(Image), typeof(CanvasGroup), typeof(ArAddController));
        var arrow = arArrow.GetComponent<ArAddController>();
        arrow.target = arCandidates.transform;
        arrow.fadeGroup = arArrow.GetComponent<CanvasGroup>();

        GameObject sticker = UI("Sticker", ar.transform, 0, 300, 300, 300, typeof(Image), typeof(CanvasGroup));
        var move = ar.GetComponent<MoveController>();
        move.target = (RectTransform)sticker.transform;
        // 1920 here is the canvas height set above.
        move.canvasHeight = 1920;
        move.lockCanvasGroup = sticker.GetComponent<CanvasGroup>();
        var drag = ar.GetComponent<DraggableTarget>();
        drag.target = arCandidates.transform;
        drag.targetCamera = mainCamera;
        drag.hitTestUnLock = true;

        // Returning to the map hides the AR screen, stops PinManagerTransform, then refreshes zoom
        // and drag on the pins, in that order.
        ButtonAt("MapButton", ar.transform, -400, 860, arScreen.hide, () => pinManagerTransform.enabled = false,
            pinManager.updateZoomAll, pinManager.updateDragAll);
        // Entering AR shows the screen and enables PinManagerTransform before moving the
        // candidates and switching the pins to AR mode.
        ButtonAt("ArButton", ui, 400, -860, arScreen.show, () => pinManagerTransform.enabled = true,
            pinManagerTransform.moveCondidatesToArPosition, pinManager.gotoArMode);

        // Buttons of the map screen
        power.voteButton = ButtonAt("VoteButton", ui, 0, -820, power.vote);
        // Each candidate button selects its candidate, sets its emotion to 1, and sets the
        // scaler's index to match the candidates array before applying it. The lambdas capture the
        // controllers built above.
        ButtonAt("DonaldButton", ui, -300, -200, () => candidatesManager.selectCandidate(donald), () => donald.setEmation(1),
            () => scaler.setCandidate(0), scaler.applyCandidate);
        ButtonAt("HillaryButton", ui, 300, -200, () => candidatesManager.selectCandidate(hillary), () => hillary.setEmation(1),
            () => scaler.setCandidate(1), scaler.applyCandidate);
        ButtonAt("BooButton", ui, -300, -580, candidatesManager.setBoo);
        ButtonAt("CheerButton", ui, 300, -580, candidatesManager.setCheer);
        ButtonAt("RouteButton", ui, -400, -860, pinManager.routeToPlace);
        ButtonAt("NearestButton", ui, -200, -860, pinManager.selectNearestGeoPin);
        ButtonAt("MyLocationButton", ui, 200, -860, pinManager.moveMapToUser);
        ButtonAt("ScreenshotButton", ui, -400, 500, main.takeScreenshot);
        ButtonAt("ShareButton", ui, -400, 380, main.shareLastScreenshot);
        ButtonAt("StoreButton", ui, 400, 500, webProtocol.gotoExtApp);

        // Realtime debug panel
        GameObject debugPanel = UI("Debug", canvas, 0, -300, 1000, 400, typeof(Image), typeof(WebSocketDebugArea));
        var debugArea = debugPanel.GetComponent<WebSocketDebugArea>();
        debugArea.webProtocolInstance = webProtocol;
        debugArea.pointIdInput = UI("PointId", debugPanel.transform, -300, 150, 300, 60, typeof(InputField)).GetComponent<InputField>();
        // The point id field starts at "1".
        debugArea.pointIdInput.text = "1";
        debugArea.outputDataInput = UI("DebugOutput", debugPanel.transform, 0, 150, 300, 60, typeof(InputField)).GetComponent<InputField>();
        debugArea.incomingServerDataText = Label("DebugIncoming", debugPanel.transform, 0, -100, "");
        debugArea.connectButton = ButtonAt("DebugConnect", debugPanel.transform, 300, 150, debugArea.connect);
        GameObject operations = UI("DebugOperations", debugPanel.transform, 0, 50, 1000, 100);
        // The Send and Close buttons sit in an operations panel that starts hidden.
        operations.SetActive(false);
        debugArea.operationPanel = operations;
        ButtonAt("DebugSend", operations.transform, -200, 0, debugArea.send);
        ButtonAt("DebugClose", operations.transform, 200, 0, debugArea.close);

        // Onboarding
        CustomSlider intro = Pages("Intro", canvas, true, true, "IntroPage1", "IntroPage2", "IntroPage3");
        GameObject dots = UI("IntroDots", intro.transform, 0, -860, 300, 40, typeof(ToggleGroup));
        // Three dots for the three pages, 60 apart at x -60, 0 and 60, all in one ToggleGroup.
        intro.dots = new Toggle[3];
        for (int i = 0; i < 3; i++)
        {
            intro.dots[i] = UI("Dot" + (i + 1), dots.transform, -60 + 60 * i, 0, 30, 30, typeof(Toggle)).GetComponent<Toggle>();
            intro.dots[i].group = dots.GetComponent<ToggleGroup>();
        }
        // The first dot starts on.
        intro.dots[0].isOn = true;
        // When the intro finishes hiding, main.init runs.
        intro.OnEndHide.AddListener(main.init);

        // App
        main.intro = intro;
        main.mapUI = mapUIObject;
        main.pinManager = pinManager;
        main.mainCamera = mainCamera;
        main.screenshotRawImage = screenshot.GetComponent<RawImage>();
        webProtocol.pinManager = pinManager;
        // When the socket closes, the pins update first, then the vote animation plays, then the
        // free-vote UI updates.
        webProtocol.OnSocketClose.AddListener(pinManager.immediateSocketUpdatePins);
        webProtocol.OnSocketClose.AddListener(mapUI.showVoteAnimation);
        webProtocol.OnSocketClose.AddListener(mapUI.updateFreeVoteUI);
        routeController.manager = pinManager;
        routeController.lineConstructor = route;
        routeController.previewLineConstructor = routePreview;
        routeController.mode = RouteController.RouteTravelMode.walking;

        // One tileset pixel is MapScale canvas units; the constant shifts the projection's origin to
        // the map's centre at that scale: (1 - 2 * magicConstant) * scale = 1.
        pinManager.scale = MapScale;
        // With MapScale 1.875 this gives (1 - 0.5333) / 2 = 0.2333. Check: (1 - 2 * 0.2333) *
        // 1.875 = 1.
        pinManager.magicConstant = (1 - 1 / (double)MapScale) / 2;
        pinManager.routeController = routeController;
        pinManager.onlineMaps = map;
        pinManager.canvasRect = canvas;
        pinManager.selfPin = selfPin;
        pinManager.inactivePinsContainer = (RectTransform)hiddenPins.transform;
        pinManager.placeName = placeName;

        // Prefabs
        prefabs.gameObject.SetActive(false);
        // The pin template lives under the inactive Prefabs holder.
        pinManager.pinPrefab = PinPrefab(prefabs);
        // The route edge is a 16 by 16 template and the line a 1 by 1 template. Both carry
        // LineAnimator.
        route.edge = UI("RouteEdge", prefabs, 0, 0, 16, 16, typeof(Image), typeof(LineAnimator));
        route.line = UI("RouteLine", prefabs, 0, 0, 1, 1, typeof(Image), typeof(LineAnimator));
        routePreview.edge = route.edge;
        routePreview.line = route.line;
        // Four slots, each filled at the integer value of one FingerType and named "Finger" plus
        // that value's name.
        mapUI.fingerPrefabs = new GameObject[4];
        foreach (MapUIController.FingerType type in Enum.GetValues(typeof(MapUIController.FingerType)))
        {
            mapUI.fingerPrefabs[(int)type] = UI("Finger" + type, prefabs, 0, 0, 80, 120, typeof(Image), typeof(VoteFingerController));
        }
    }

    /// <summary>
    /// Builds one candidate's face at x, 145 below the panel's centre, with a vote panel beneath
    /// it. The vote label is returned through votes. The emotions are Poor, Standard and Happy in
    /// that order, and the face starts on Standard.
    /// </summary>
    CandidateEmotionController Candidate(string name, Transform parent, float x, out Text votes)
    {
        GameObject go = UI(name, parent, x, -145, 250, 300, typeof(Image), typeof(CandidateEmotionController));
        var candidate = go.GetComponent<CandidateEmotionController>();
        candidate.image = go.GetComponent<Image>();
        candidate.emotions = Sprites(name + "Poor", name + "Standard", name + "Happy");
        candidate.image.sprite = candidate.emotions[1];
        GameObject panel = UI(name + "VotesPanel", go.transform, 0, -170, 200, 60);
        votes = Label(name + "Votes", panel.transform, 0, 0, "");
        return candidate;
    }

    /// <summary>
    /// Builds the pin template. PinTransform and PinAnimatorController point at each other, and the
    /// child images are stacked in creation order: background, rings, icons, then the leg and its
    /// two dots. The six emotion sprites hold the three Hillary faces before the three Donald
    /// faces. Animators are added to both icons and to the "be the first" label.
    /// </summary>
    GameObject PinPrefab(Transform prefabs)
    {
        GameObject pin = UI("Pin", prefabs, 0, 0, 100, 140, typeof(Image), typeof(Button), typeof(Animator), typeof(PinTransform), typeof(PinAnimatorController));
        var view = pin.GetComponent<PinAnimatorController>();
        var place = pin.GetComponent<PinTransform>();
        place.rectTransform = (RectTransform)pin.transform;
        place.pin = view;
        view.pinTransform = place;
        Transform t = pin.transform;
        view.backgroundImage = Picture("Background", t, 0, 20, 90, Color.gray);
        view.hillaryVotesRing = Picture("HillaryRing", t, 0, 20, 100, Color.blue);
        view.donaldVotesRing = Picture("DonaldRing", t, 0, 20, 100, Color.red);
        view.hillaryIcon = Picture("HillaryIcon", t, 0, 20, 70, Color.white);
        view.donaldIcon = Picture("DonaldIcon", t, 0, 20, 70, Color.white);
        view.leg = Picture("Leg", t, 0, -40, 10, Color.gray);
        view.legDot1 = Picture("LegDot1", t, 0, -60, 12, Color.gray);
        view.legDot2 = Picture("LegDot2", t, 0, -70, 20, Color.gray);
        view.hillaryAnimator = view.hillaryIcon.gameObject.AddComponent<Animator>();
        view.donaldAnimator = view.donaldIcon.gameObject.AddComponent<Animator>();
        view.bethefirstText = Label("BeTheFirst", t, 0, 20, "be the first");
        view.bethefirstAnimator = view.bethefirstText.gameObject.AddComponent<Animator>();
        view.bethefirstColor = new Color(0.6f, 0.6f, 0.6f, 1);
        view.bethefirstIconColor = new Color(0.9f, 0.9f, 0.9f, 1);
        view.bethefirstDot2Color = new Color(0.6f, 0.6f, 0.6f, 0.5f);
        view.emotions = Sprites("HillaryPoor", "HillarySad", "HillaryHappy", "DonaldPoor", "DonaldSad", "DonaldHappy");
        return pin;
    }
}
