// One test for each job of the app, run the way a user runs it: the scene the example builds, the
// phone's input and real frames, with the server stand-in up.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each fact starts the app through the base class's helpers (Launch, LaunchToMap, Run, WaitUntil,
/// Pin, scene) and then asserts on scene objects. The script commands given to Run, such as "wait",
/// "tap", "swipe", "pinch", "location", "slide", "type" and "key", are read by that base class.
/// Sensor and camera values are set directly on EngineHost fields before the frames that read them.
/// </summary>
public class JobTests : AppTest
{
    /// <summary>
    /// The same text is used three ways: the expected PlaceName label, the name Pin looks up, and
    /// the target of the "tap" commands in the vote and back-key facts.
    /// </summary>
    const string RedSquare = "Booth 1 Red Square";

    /// <summary>The server's total for an interaction, as the app's stats request reads it.</summary>
    static int Total(int interactionId)
    {
        // The body is built by concatenation, so an id of 101 gives {"interaction_id": [101]}. The
        // id is an int, so it needs no quoting or culture handling here.
        var body = new StringContent("{\"interaction_id\": [" + interactionId + "]}", Encoding.UTF8, "application/json");
        // Both .Result calls block, so the total is read synchronously between script steps. The
        // request goes through the base class's shared http client.
        string answer = http.PostAsync("http://api.pollmap.example/hdar/points/stats/", body).Result.Content.ReadAsStringAsync().Result;
        // Only the first entry of "results" is read, so exactly one interaction id is asked for
        // per call.
        return SimpleJSON.JSON.Parse(answer)["results"][0]["sum_total"].AsInt;
    }

    /// <summary>Standing next to Red Square with the map open and that booth selected.</summary>
    void AtRedSquare()
    {
        // The map must already be open, because the location command moves the self pin and the
        // map rather than ending the intro.
        LaunchToMap();
        // These coordinates put the user within reach of booth 1. The vote, debug, route, AR and
        // candidate facts all build on that selection.
        Run("location 55.7560 37.6180");
        // The wait is given a limit of 6, because the label changes only after the booth list has
        // come back and the fix has been matched to a booth.
        WaitUntil(() => scene.Get<Text>("PlaceName").text == RedSquare, 6);
    }

    /// <summary>
    /// Console.Out is restored in finally, so an assertion that fails inside the action cannot
    /// leave later output going into the StringWriter. The returned text is how these facts read
    /// logged Java calls and OpenURL lines.
    /// </summary>
    string Output(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void StartShowsIntroOnceThenOpensMap()
    {
        // On the first launch, the intro is shown, the map is hidden, and the onboarding key is
        // already stored within 0.6.
        Launch();
        Run("wait 0.6");
        Assert.True(scene["Intro"].activeSelf);
        Assert.False(scene["MapUI"].activeSelf);
        Assert.True(PlayerPrefs.HasKey("onboarding"));

        // On the second launch, the key stored by the first launch skips the intro. At 0.2 neither
        // the intro nor the map is on yet, and the map appears by 0.7 in total.
        Launch();
        Run("wait 0.2");
        Assert.False(scene["Intro"].activeSelf);
        Assert.False(scene["MapUI"].activeSelf);
        Run("wait 0.5");
        Assert.True(scene["MapUI"].activeSelf);
        Assert.True(scene["Pins"].activeSelf);
    }

    [Fact]
    public void IntroPagesThroughAndOpensMap()
    {
        Launch();
        // A swipe from x 900 to x 100 at the same height moves right to left, which turns to the
        // next page. The dot toggles follow the page that is shown.
        Run("wait 0.3", "swipe 900 900 100 900", "wait 1");
        Assert.True(scene.Get<Toggle>("Dot2").isOn);
        Assert.False(scene.Get<Toggle>("Dot1").isOn);
        Assert.True(scene["IntroPage2"].activeSelf);
        Assert.False(scene["IntroPage1"].activeSelf);

        Run("swipe 900 900 100 900", "wait 1");
        Assert.True(scene.Get<Toggle>("Dot3").isOn);
        Assert.False(scene["MapUI"].activeSelf);
        // The third swipe goes past the last page, which hides the intro and opens the map. The
        // longer wait of 1.5 lets the hide finish first.
        Run("swipe 900 900 100 900", "wait 1.5");
        Assert.False(scene["Intro"].activeSelf);
        Assert.True(scene["MapUI"].activeSelf);
        // Four booths are expected from the booth list around the start position once the map
        // opens.
        WaitUntil(() => scene.pinManager.pinDatas.Length == 4);
    }

    [Fact]
    public void BoothPinsComeFromServerAndFollowItsAnswers()
    {
        LaunchToMap();
        WaitUntil(() => scene.pinManager.pinDatas.Length == 4);
        PinAnimatorController arbat = Pin("Booth 4 Arbat");
        // Arbat has 3 and 15 votes, so the total is 18. The rings fill 3/18 ≈ 0.167 and 15/18 ≈
        // 0.833 (checked to 3 decimals), and the pin background takes the larger side's colour.
        Assert.Equal(3, arbat.data.donaldVotes);
        Assert.Equal(15, arbat.data.hillaryVotes);
        Assert.Equal(18, arbat.data.totalVotes);
        Assert.Equal(3f / 18, arbat.donaldVotesRing.fillAmount, 3);
        Assert.Equal(15f / 18, arbat.hillaryVotesRing.fillAmount, 3);
        Assert.Equal(arbat.hillaryBackgroundIconColor, arbat.backgroundImage.color);
        PinAnimatorController kitay = Pin("Booth 3 Kitay-Gorod");
        // Kitay-Gorod shows the be-the-first text, and its rings are split evenly at 0.5.
        Assert.True(kitay.bethefirstText.gameObject.activeSelf);
        Assert.Equal(0.5f, kitay.donaldVotesRing.fillAmount);

        // Moving the map more than a view's width asks again: the far booth alone stays.
        Run("location 55.7930 37.6790", "wait 3.5", "tap MyLocationButton");
        WaitUntil(() => scene.pinManager.pinDatas.Length == 1);
        Run("wait 0.2");
        Assert.Equal("Booth 5 Sokolniki", scene.pinManager.pinDatas[0].name);
        // Passing true counts inactive children too, so the three booths that left must be
        // destroyed, not merely hidden.
        Assert.Single(scene["MapUI"].GetComponentsInChildren<PinAnimatorController>(true));
        // The data array and the pin array must stay paired: the first data entry's pin is the
        // first pin.
        Assert.Same(scene.pinManager.pinDatas[0].pin, scene.pinManager.pins[0]);
    }

    [Fact]
    public void PinsFollowPanAndZoom()
    {
        LaunchToMap();
        WaitUntil(() => scene.pinManager.pinDatas.Length == 4);
        Run("wait 0.6");
        Transform red = Pin(RedSquare).transform;
        Transform kitay = Pin("Booth 3 Kitay-Gorod").transform;
        Vector3 before = red.localPosition;
        // Before the pan, Kitay-Gorod is out of view and is parented under HiddenPins. After the
        // pan, it moves under Pins.
        Assert.Same(scene["HiddenPins"].transform, kitay.parent);

        // The swipe drags 200 px right to left, so Red Square's x falls by 200 ± 5 while its y
        // stays within 1.
        Run("swipe 740 1300 540 1300", "wait 0.6");
        Assert.InRange(red.localPosition.x - before.x, -205f, -195f);
        Assert.InRange(red.localPosition.y - before.y, -1f, 1f);
        Assert.Same(scene["Pins"].transform, kitay.parent);
        // Draw order: the higher pin first, the self pin before all.
        Assert.Equal(0, scene.pinManager.selfPin.transform.GetSiblingIndex());
        Assert.True(red.GetSiblingIndex() < kitay.GetSiblingIndex());

        Vector3 offset = red.localPosition;
        // Spreading the fingers from 100 to 400 is a factor of 4, which is two zoom steps to 17.
        // Each step doubles every offset from the centre, so the ratio lands between 3.9 and 4.1.
        Run("pinch 540 1300 100 400", "wait 0.2");
        Assert.Equal(17, scene.map.zoom);
        Assert.InRange(red.localPosition.x / offset.x, 3.9f, 4.1f);
        // A squeeze from 400 down to 6 would go far below the limit, so the zoom stops at the pin
        // manager's minZoom.
        Run("pinch 540 1300 400 6", "wait 0.2");
        Assert.Equal(scene.pinManager.minZoom, scene.map.zoom);

        // The pins and the self pin turned off and on keep one handler each for the map moves.
        int moves = scene.map.OnChangePosition.GetInvocationList().Length;
        scene["Pins"].SetActive(false);
        scene["Pins"].SetActive(true);
        Assert.Equal(moves, scene.map.OnChangePosition.GetInvocationList().Length);
    }

    [Fact]
    public void TapOnPinShowsDetails()
    {
        LaunchToMap();
        WaitUntil(() => Pin("Booth 2 Tverskaya") != null);
        // This is booth 2 with -7 and 9 votes. The bars take a max of 7 + 9 = 16 and a floor of a
        // quarter, which is 4. Donald's bar gets max(4, 4 + 0.75 * -7 = -1.25) = 4, and Hillary's
        // gets 4 + 0.75 * 9 = 10.75.
        Run("tap Booth 2 Tverskaya", "wait 0.5");
        Assert.True(scene["PinInfo"].activeSelf);
        PinManager manager = scene.pinManager;
        Assert.Equal("Booth 2 Tverskaya", manager.pinInfoName.text);
        Assert.Equal("-7", manager.pinInfoDonaldText.text);
        Assert.Equal("9", manager.pinInfoHillaryText.text);
        Assert.Equal(16, manager.pinInfoDonald.maxValue);
        Assert.Equal(4, manager.pinInfoDonald.value, 3);
        Assert.Equal(10.75f, manager.pinInfoHillary.value, 3);
        Assert.Equal(Vector2.zero, manager.pinInfoDonaldText.rectTransform.pivot);
    }

    [Fact]
    public void GpsFixMovesSelfPinAndSelectsBoothInReach()
    {
        AtRedSquare();
        double lng, lat;
        // GetPosition writes longitude first and latitude second, which is the reverse of the
        // order in the location command.
        scene.map.GetPosition(out lng, out lat);
        Assert.Equal(37.6180, lng, 4);
        Assert.Equal(55.7560, lat, 4);
        // A booth within reach becomes the selected pin, and the vote button is enabled.
        Assert.Same(Pin(RedSquare), scene.pinManager.selectedPin);
        Assert.True(scene.Get<Button>("VoteButton").interactable);
        Assert.Equal(55.7560, scene.pinManager.selfPin.lat, 4);

        // Zooming in scales the reach circle around the self pin, so its width grows past 400.
        Run("pinch 540 1300 100 800", "wait 0.2");
        Assert.True(scene["Radius"].GetComponent<RectTransform>().sizeDelta.x > 400);

        // Walking east, out of reach: the arrow turns east and the practice place shows.
        Run("location 55.7560 37.6250", "wait 3.5");
        Assert.Equal(270, scene["Direction"].transform.localEulerAngles.z, 1);
        Assert.Null(scene.pinManager.selectedPin);
        Assert.Equal("1st try place", scene.Get<Text>("PlaceName").text);
    }

    [Fact]
    public void VotePracticeThenRealVoteOverWebSocket()
    {
        // The culture is set before the app handles the vote, so counts and coordinates must
        // survive a comma decimal separator.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");  // a phone that writes decimal commas
        AtRedSquare();
        // Interaction 101 is booth 1's Donald side, so its server total is the baseline for the
        // real vote.
        int before = Total(101);
        // The first vote is the practice vote. It uses up freeVotes, hides the FreeVote panel and
        // spawns a cheering finger under MapUI, and the server total must stay unchanged.
        Run("tap VoteButton", "wait 1.3");
        Assert.Equal(0, WebProtocol.freeVotes);
        Assert.False(scene["FreeVote"].activeSelf);
        Assert.Equal(before, Total(101));
        Assert.NotNull(scene["MapUI"].transform.Find("FingerDONALD_CHEER(Clone)"));

        // The second vote sets a power of 2 on the slider and selects the booth again before
        // voting. The pin's count must then rise by exactly 2 through the socket.
        Run("slide VotePower 2", "tap Booth 1 Red Square", "tap VoteButton");
        PinAnimatorController red = Pin(RedSquare);
        WaitUntil(() => red.data.donaldVotes == before + 2, 6);
        Assert.Equal(before + 2, Total(101));
        // The last change is remembered as a delta of 2 on this pin, which is what drives the
        // shake.
        Assert.Equal(2, scene.pinManager.lastDeltaVibes);
        Assert.Same(red, scene.pinManager.lastShakedPin);
        // The pin info blinks between the count without and with the new vibes.
        WaitUntil(() => scene.pinManager.pinInfoDonaldText.text == before.ToString());
        WaitUntil(() => scene.pinManager.pinInfoDonaldText.text == (before + 2).ToString());
        // A weak vote (3 or less) shows the message about stronger vibes after the fingers.
        WaitUntil(() => scene["VibesMessage"].activeSelf, 6);
    }

    [Fact]
    public void DebugPanelConnectsSendsAndCloses()
    {
        AtRedSquare();
        // The practice vote comes first, because before it the debug connect has no socket to use.
        Run("tap VoteButton", "wait 1");
        // The interaction id and force are set directly, so the debug connection sends a force of
        // 2 to interaction 301.
        scene.webProtocol.interactionId = "301";
        scene.webProtocol.votedForce = 2;
        int before = Total(301);
        // The typed point id 3 becomes the last part of the socket address checked below.
        Run("type PointId 3");
        Text incoming = scene.Get<Text>("DebugIncoming");

        // Connecting sends the vote; the answer shows, and the socket closes once it came.
        Run("tap DebugConnect");
        WaitUntil(() => incoming.text.Contains("--close--"));
        // The log must show the socket address and an answer carrying the new total, before + 2.
        // Connect must be enabled again, and the operations panel hidden.
        Assert.Contains("--open connection-- ws://api.pollmap.example/realtime/clients/universal_event/3", incoming.text);
        Assert.Contains("\"301\":[" + (before + 2) + "]", incoming.text);
        Assert.True(scene.Get<Button>("DebugConnect").interactable);
        Assert.False(scene["DebugOperations"].activeSelf);

        // With no answer awaited the socket stays open for sending until closed by hand.
        scene.webProtocol.interactionId = string.Empty;
        string output = Output(() =>
        {
            Run("tap DebugConnect", "wait 0.3");
            Assert.False(scene.Get<Button>("DebugConnect").interactable);
            Run("tap DebugSend", "wait 0.3", "tap DebugClose", "wait 0.3");
        });
        // Splitting on a marker and subtracting one counts its occurrences. This expects two
        // update messages: one sent on connect and one from DebugSend.
        Assert.Equal(2, output.Split("\"action\": \"interaction.update\"").Length - 1);
        // Two close markers are expected in all: one from the first connection and one from the
        // manual close, with the last at the end of the log.
        Assert.Equal(2, incoming.text.Split("--close--").Length - 1);
        Assert.EndsWith("--close--", incoming.text);
        Assert.True(scene.Get<Button>("DebugConnect").interactable);
    }

    [Fact]
    public void RouteToBoothIsDrawnAndFollowsTheMap()
    {
        // The culture is set first, so route coordinates written into the request must not take
        // commas.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");  // a phone that writes decimal commas
        AtRedSquare();
        Run("tap RouteButton");
        LineConstructor route = scene.routeController.lineConstructor;
        // The route is ready once the line object has five children, its first segment is READY
        // and the line holds three points.
        WaitUntil(() => route.transform.childCount == 5);
        Assert.Equal(RouteController.SegmentStatus.READY, scene.routeController.segments[0].status);
        Assert.Equal(3, route.points.Count);
        Assert.True(scene["RoutePreview"].activeSelf);
        // The preview panel shows with the route, and it is gone within 2.2.
        Run("wait 2.2");
        Assert.False(scene["RoutePreview"].activeSelf);

        Vector3 before = route.transform.position;
        // A left-to-right swipe of 200 px moves the route object by +200 ± 5 in x.
        Run("swipe 540 1300 740 1300", "wait 0.2");
        Assert.InRange(route.transform.position.x - before.x, 195f, 205f);
        Vector2 last = route.points[2];
        Vector3 place = route.transform.localPosition;
        // Spreading the fingers from 200 to 400 is one zoom step. Both the last point's distance
        // from the origin and the line's local offset must double, checked to one decimal.
        Run("pinch 540 1300 200 400", "wait 0.2");
        Assert.Equal(2, route.points[2].magnitude / last.magnitude, 1);
        Assert.Equal(2, route.transform.localPosition.magnitude / place.magnitude, 1);
    }

    [Fact]
    public void ArViewPlacesPinsAroundTheUser()
    {
        AtRedSquare();
        // Without a gyroscope, the AR view must still open, but it shows the sensor warning naming
        // the gyroscope.
        EngineHost.supportsGyroscope = false;
        Run("tap ArButton", "wait 0.5");
        Assert.True(scene["AR"].activeSelf);
        // Each active AR pin stands at exactly radius from the user in the x–z plane. The
        // precision of 0 digits compares the values rounded to whole units.
        foreach (PinTransform pin in scene.pinManager.pinTranforms)
        {
            if (pin.gameObject.activeSelf) Assert.Equal(scene.pinManager.radius, new Vector2(pin.transform.localPosition.x, pin.transform.localPosition.z).magnitude, 0);
        }
        Assert.True(scene["SensorError"].activeSelf);
        Assert.Contains("\nГироскоп (отсутствует)", scene.Get<Text>("SensorErrorText").text);
        // Red Square is north-east of the user: the candidates stand that way.
        Vector3 candidates = scene["ArCandidates"].transform.localPosition;
        Assert.True(candidates.x > 0 && candidates.z > 0);
        Vector3 booth = Pin(RedSquare).transform.localPosition;
        Assert.True(booth.x > 0 && booth.z > 0);
        // Smoothing the compass keeps the heading that an unsmoothed reading gives.
        EngineHost.compassRawVector = new Vector3(20, -50, -15);
        Run("wait 0.5");
        Vector3 heading = scene["PinsView"].transform.localRotation * Vector3.forward;
        scene.pinManagerTransform.magneticNoiseReduction = 0.5f;
        Run("wait 0.5");
        Assert.InRange(Vector3.Angle(heading, scene["PinsView"].transform.localRotation * Vector3.forward), 0f, 1f);

        Quaternion level = scene["PinsView"].transform.localRotation;
        // A tilted acceleration reading must change the view's rotation away from the level one
        // sampled just before.
        EngineHost.acceleration = new Vector3(0, -0.7f, -0.7f);
        Run("wait 0.3");
        Assert.NotEqual(level, scene["PinsView"].transform.localRotation);

        // Back on the map, the pins view is unrotated and the pins are flattened back to z 0.
        Run("tap MapButton", "wait 0.7");
        Assert.False(scene["AR"].activeSelf);
        Assert.Equal(Quaternion.identity, scene["PinsView"].transform.localRotation);
        Assert.Equal(0, Pin(RedSquare).transform.localPosition.z);
    }

    [Fact]
    public void CameraPictureFillsTheArView()
    {
        LaunchToMap();
        Run("tap ArButton", "wait 0.5");
        CameraController camera = scene.cameraController;
        RawImage picture = camera.cameraRawImage;
        // In the AR view, the webcam texture is what the raw image shows, and it is playing.
        Assert.Same(camera.webCamTexture, picture.texture);
        Assert.True(camera.webCamTexture.isPlaying);
        // The image is turned so that its euler z reads 270. Subtracting 360 compares it as -90,
        // and the image is sized 1920 by 1080.
        Assert.Equal(-90, picture.rectTransform.localEulerAngles.z - 360, 1);
        Assert.Equal(new Vector2(1920, 1080), picture.rectTransform.sizeDelta);
        // The camera button moves to the next device, named "Camera 1".
        Run("wait 2", "tap NextCameraButton", "wait 1");
        Assert.Equal("Camera 1", camera.webCamTexture.deviceName);

        // Relaunched with 23, the AR view takes its picture from NatCam's preview instead, scaled
        // to fill the screen.
        Launch(23);
        Run("wait 1", "tap ArButton", "wait 0.5");
        Assert.Same(NatCamU.NatCam.Preview, scene.cameraController.cameraRawImage.texture);
        Assert.Equal(NatCamU.ScaleMode.FillScreen, scene.cameraController.cameraRawImage.GetComponent<NatCamU.NatCamPreviewScaler>().scaleMode);
    }

    [Fact]
    public void CandidatesChooseBooCheerAndSelfieLogo()
    {
        AtRedSquare();
        var donald = scene.Get<CandidateEmotionController>("Donald");
        // Tapping the Donald button selects that candidate with the happy sprite. It scales the
        // candidate above 1 and shrinks the other below 0.1, and shows booth 1's count with no
        // decimals.
        Run("tap DonaldButton", "wait 0.5");
        Assert.Same(donald, scene.candidatesManager.selectedCandidate);
        Assert.Equal("DonaldHappy", donald.image.sprite.name);
        Assert.True(scene["Donald"].transform.localScale.x > 1);
        Assert.True(scene["Hillary"].transform.localScale.x < 0.1f);
        Assert.Equal(Pin(RedSquare).data.donaldVotes.ToString("F0"), scene.Get<Text>("DonaldVotes").text);

        // Boo switches the sprite to the poor face. The following vote records a force of -5: the
        // selfie text shows 5/10, the finger is flipped to y -1, and the logo takes the Trump
        // colour.
        Run("tap BooButton");
        Assert.Equal("DonaldPoor", donald.image.sprite.name);
        Run("tap VoteButton", "wait 0.2");
        Assert.Equal("5/10", scene.Get<Text>("SelfyValue").text);
        Assert.Equal(-1, scene["SelfyFinger"].transform.localScale.y);
        Assert.Equal(scene.Get<SelfyLogoController>("SelfyLogo").trumpColor, scene.Get<Image>("SelfyLogo").color);
        Assert.Equal(-5, scene.webProtocol.votedForce);
        // Cheer switches the same candidate back to the happy sprite.
        Run("tap CheerButton");
        Assert.Equal("DonaldHappy", donald.image.sprite.name);
    }

    [Fact]
    public void ScreenshotIsSavedAddedToGalleryAndShared()
    {
        LaunchToMap();
        // Screenshot and share run in one capture, so the logged Java calls of both can be
        // searched below.
        string output = Output(() => Run("tap ScreenshotButton", "tap ShareButton"));
        string path = Main.savedScreenshotPath;
        // The file name starts with the current date and hour under dataPath, so only that prefix
        // is compared.
        Assert.StartsWith(Path.Combine(dataPath, "vzlom_screenshot_" + DateTime.Now.ToString("yyyy-MM-dd_HH")), path);
        byte[] jpeg = File.ReadAllBytes(path);
        // A JPEG file starts with the bytes FF D8, which shows that the saved file was encoded as
        // JPEG.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });
        // The gallery entry is logged as a ContentValues put whose "_data" key holds the saved
        // path.
        Assert.Contains("ContentValues.put(java.lang.String(\"_data\"), java.lang.String(\"" + path + "\"))", output);
        // The date taken is in milliseconds since 1970, as the gallery reads it.
        long taken = long.Parse(System.Text.RegularExpressions.Regex.Match(output, @"java\.lang\.Long\((\d+)\)").Groups[1].Value);
        Assert.InRange(DateTimeOffset.Now.ToUnixTimeMilliseconds() - taken, 0, 60000);
        // A second screenshot renders into the same texture.
        Texture texture = scene.Get<RawImage>("Screenshot").texture;
        Run("tap ScreenshotButton");
        Assert.Same(texture, scene.Get<RawImage>("Screenshot").texture);
        Assert.Contains("insert(Media.EXTERNAL_CONTENT_URI", output);
        Assert.Contains("file \"" + path + "\"", output);
        // openUrl's output is captured separately and must log the URL it was given.
        Assert.Contains("OpenURL https://example.com/", Output(() => scene.main.openUrl("https://example.com/")));
    }

    [Fact]
    public void ScreensShowAndHideWithEvents()
    {
        LaunchToMap();
        ScreenAnimatorController screen = scene.arScreen;
        int shown = 0, hidden = 0;
        // The listeners count the show and hide end events, so each must fire exactly once for one
        // show and one hide.
        screen.OnShowEnd.AddListener(() => shown++);
        screen.OnHideEnd.AddListener(() => hidden++);
        Run("tap ArButton", "wait 0.7");
        Assert.Equal("show", screen.animator.currentState);
        Assert.Equal(1, shown);
        // A shown screen is moved to the canvas's last child, so it draws above the others.
        Assert.Equal(scene.canvas.childCount - 1, screen.transform.GetSiblingIndex());

        // Setting the event handler's flag to true and then false over two frames must leave the
        // TV animator in its "off" state.
        var flags = screen.GetComponent<AnimatorEventHandler>();
        flags.flag = true;
        Run("wait 0.1");
        flags.flag = false;
        Run("wait 0.1");
        Assert.Equal("off", scene.cameraController.animatorTV.currentState);

        // Right after Map is tapped, the screen is in its hide state but still active. It turns
        // inactive only after the hide animation, firing OnHideEnd once.
        Run("tap MapButton", "wait 0.2");
        Assert.Equal("hide", screen.animator.currentState);
        Assert.True(screen.gameObject.activeSelf);
        Run("wait 0.5");
        Assert.False(screen.gameObject.activeSelf);
        Assert.Equal(1, hidden);
    }

    [Fact]
    public void GesturesMoveScaleAndDragTargets()
    {
        LaunchToMap();
        Run("tap ArButton", "wait 0.3");
        RectTransform sticker = scene["Sticker"].GetComponent<RectTransform>();
        Vector2 start = sticker.anchoredPosition;
        // Touches are added to EngineHost by hand and one frame is stepped per change. A 50 px
        // move in x moves the sticker by 50, and the sticker stops blocking raycasts while
        // dragged.
        EngineHost.touches.Add(new Touch(0, new Vector2(100, 100), TouchPhase.Began));
        driver.Frame();
        EngineHost.touches[0] = new Touch(0, new Vector2(150, 100), TouchPhase.Moved);
        driver.Frame();
        Assert.Equal(start.x + 50, sticker.anchoredPosition.x, 1);
        Assert.False(scene.Get<CanvasGroup>("Sticker").blocksRaycasts);
        // The dragged target follows in camera space while the finger is down.
        Assert.Same(Camera.main.transform, scene["ArCandidates"].transform.parent);
        // A second finger neither snaps the dragged target back nor jumps the sticker to the pinch centre.
        Vector3 dragged = scene["ArCandidates"].transform.localPosition;
        Vector2 moved = sticker.anchoredPosition;
        // A second finger begins, with touch id 1 at x 400, in a frame of its own.
        EngineHost.touches.Add(new Touch(1, new Vector2(400, 100), TouchPhase.Began));
        driver.Frame();
        Assert.Equal(dragged, scene["ArCandidates"].transform.localPosition);
        Assert.Equal(moved.x, sticker.anchoredPosition.x, 1);
        Assert.Equal(moved.y, sticker.anchoredPosition.y, 1);
        // Lifting all fingers makes the sticker block raycasts again. It also puts the candidates
        // back under the pins view.
        EngineHost.touches.Clear();
        driver.Frame();
        Assert.True(scene.Get<CanvasGroup>("Sticker").blocksRaycasts);
        Assert.Same(scene["PinsView"].transform, scene["ArCandidates"].transform.parent);

        // Two fingers: spread to twice the distance and turn a quarter.
        Run("pinch 540 1300 200 400 90");
        Assert.Equal(2, sticker.localScale.x, 2);
        Assert.Equal(90, sticker.localEulerAngles.z, 1);
    }

    [Fact]
    public void ScriptExceptionAndWordForNumberArePrintedAndTheAppGoesOn()
    {
        LaunchToMap();
        // Before the practice vote is used there is no socket: connecting throws, as the script is written.
        string output = Output(() => Run("tap DebugConnect", "swipe left", "location 55.7560 37.6180"));
        Assert.Contains("NullReferenceException", output);
        Assert.Contains("swipe X1 Y1 X2 Y2", output);
        WaitUntil(() => scene.Get<Text>("PlaceName").text == RedSquare, 6);
    }

    [Fact]
    public void BackKeyClosesPinInfoAndToastsShow()
    {
        LaunchToMap();
        WaitUntil(() => Pin(RedSquare) != null);
        // After the booth is tapped and its info opened, the escape key must close the info within
        // 3.
        Run("tap Booth 1 Red Square", "wait 0.3", "key escape");
        WaitUntil(() => !scene["PinInfo"].activeSelf, 3);

        // makeText logs its Java calls. The toast is built and shown on the activity's UI thread,
        // with the text passed as a java.lang.String.
        string output = Output(() => AndroidToasts.makeText("Vibes sent", 0));
        Assert.Contains("currentActivity.runOnUiThread", output);
        Assert.Contains("Toast.makeText(", output);
        Assert.Contains("java.lang.String(\"Vibes sent\")", output);
        Assert.Contains(".show()", output);
    }

    [Fact]
    public void PartnerAppOrItsStorePage()
    {
        LaunchToMap();
        // StoreButton first asks for the partner app's launch intent. Within 2.3 it also opens the
        // market link and then the web store link.
        string output = Output(() => Run("tap StoreButton", "wait 2.3"));
        Assert.Contains("getLaunchIntentForPackage(java.lang.String(\"com.example.pollapp\"))", output);
        Assert.Contains("OpenURL market://details?id=com.example.pollapp", output);
        Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.pollapp", output);

        // A pause and resume shortly after the tap cancels the store fallback, so no URL is opened
        // at all.
        output = Output(() => Run("tap StoreButton", "pause", "wait 0.5", "resume", "wait 1.5"));
        Assert.DoesNotContain("OpenURL", output);
    }
}
