// Rules, branches and error paths that the app's jobs rest on, checked through the app's
// own scripts as the scene joins them (the jobs themselves are tested end to end elsewhere).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// These facts reach private members by reflection and feed hand-written JSON to the app's parsers.
/// This checks each rule without going through the network paths the jobs use.
/// </summary>
public class RuleTests : AppTest
{
    /// <summary>
    /// Static members are not included, so Field and ReadPoints find instance members only, whether
    /// public or private.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// The centre is the map's start position. Offset measures every pin from it, so a pin placed
    /// at the centre comes out near zero.
    /// </summary>
    const double CentreLng = 37.6173, CentreLat = 55.7558;

    /// <summary>
    /// Field&lt;T&gt; has no null handling: a missing field name makes GetValue fail on null, and a
    /// wrong T fails the cast.
    /// </summary>
    static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }

    /// <summary>
    /// Every single quote becomes a double quote, so the JSON written in these facts cannot hold an
    /// apostrophe inside a value.
    /// </summary>
    static JSONNode Json(string text) { return JSON.Parse(text.Replace('\'', '"')); }

    void ReadPoints(JSONNode data)
    {
        // The explicit parameter type array picks the readPoints overload that takes a JSONNode.
        // An exception thrown inside it surfaces wrapped in TargetInvocationException.
        typeof(WebProtocol).GetMethod("readPoints", Any, null, new[] { typeof(JSONNode) }, null).Invoke(scene.webProtocol, new object[] { data });
    }

    /// <summary>Runs a routine that only waits on its request (yield null) to its end, a frame per step.</summary>
    void Drive(IEnumerator routine)
    {
        // Each step of the routine is followed by one frame, so requests and Unity callbacks can
        // progress. The fact fails once 10 seconds of wall time have passed.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (routine.MoveNext()) { Assert.True(clock.Elapsed.TotalSeconds < 10, "request timed out"); driver.Frame(); }
    }

    static string Point(int id, string name, double lng, double lat, int donald, int hillary, int dId, int hId)
    {
        // Coordinates are written with InvariantCulture, so they keep a dot decimal under any
        // culture. Counts go in as strings, and the total is the sum of magnitudes: 5 and 2 give
        // 7, and -7 and 2 give 9.
        return "{'id':" + id + ",'name':'" + name + "','location':{'x':" + lng.ToString(CultureInfo.InvariantCulture) + ",'y':" + lat.ToString(CultureInfo.InvariantCulture) +
            "},'donaldVotes':'" + donald + "','hillaryVotes':'" + hillary + "','totalVotes':'" + (Math.Abs(donald) + Math.Abs(hillary)) +
            "','donaldInteractionId':'" + dId + "','hillaryInteractionId':'" + hId + "'}";
    }

    void LaunchWithPins()
    {
        LaunchToMap();
        // Waiting for the two arrays to have equal lengths makes sure every loaded booth already
        // has its pin before the facts read them.
        WaitUntil(() => scene.pinManager.pinDatas.Length >= 4 && scene.pinManager.pins.Length == scene.pinManager.pinDatas.Length);
    }

    /// <summary>A pin's offset from the map centre, as PinTransform.drag sums it.</summary>
    Vector2 Offset(double lng, double lat, double zoom)
    {
        // The pin and the negated centre are projected at the same zoom and summed. The centre
        // itself therefore comes out near zero, as the first fact checks.
        double px, py, cx, cy;
        PinTransform.geoToWorldD(lng, lat, zoom, out px, out py, scene.pinManager.magicConstant, scene.pinManager.scale);
        PinTransform.geoToWorldD(-CentreLng, -CentreLat, zoom, out cx, out cy, scene.pinManager.magicConstant, scene.pinManager.scale);
        return new Vector2((float)(px + cx), (float)(py + cy));
    }

    [Fact]
    public void GeoToWorld_CentreAtOrigin_EastRight_NorthUp_ZoomDoublesOffset()
    {
        // Only a launch is needed here, because the projection reads no more than the pin
        // manager's magicConstant and scale.
        Launch();
        Vector2 centre = Offset(CentreLng, CentreLat, 15);
        // Within a tileset pixel: the projection's half pixel and the float rounding of the scene's constant.
        Assert.InRange(Math.Abs(centre.x), 0, 4);
        Assert.InRange(Math.Abs(centre.y), 0, 4);

        // 0.01 degrees east at zoom 15: 0.01 / 360 of 256 * 2^15 tileset pixels, each `scale` canvas units.
        Vector2 east = Offset(CentreLng + 0.01, CentreLat, 15);
        // Worked example: 0.01 / 360 * 256 * 32768 ≈ 233.02 tileset pixels, which is then
        // multiplied by scale to give canvas units.
        double expected = 0.01 / 360 * 256 * 32768 * scene.pinManager.scale;
        Assert.InRange(east.x, expected - 4, expected + 4);
        Assert.InRange(Math.Abs(east.y), 0, 4);

        // North is up, stretched by Mercator's 1 / cos(lat).
        Vector2 north = Offset(CentreLng, CentreLat + 0.01, 15);
        Assert.InRange(Math.Abs(north.x), 0, 4);
        // At a latitude of 55.7558, 1 / cos ≈ 1.78, so a northward step is about 1.78 times the
        // same step east, with a 1% tolerance.
        Assert.InRange(north.y / expected, 0.99 / Math.Cos(CentreLat * Math.PI / 180), 1.01 / Math.Cos(CentreLat * Math.PI / 180));

        Vector2 east16 = Offset(CentreLng + 0.01, CentreLat, 16);
        // One zoom level up doubles the east offset, within 3 units.
        Assert.InRange(east16.x - 2 * east.x, -3, 3);
        Vector2 southWest16 = Offset(CentreLng - 0.01, CentreLat - 0.01, 16), southWest15 = Offset(CentreLng - 0.01, CentreLat - 0.01, 15);
        // South-west lies at negative x and negative y, and its y also doubles at zoom 16.
        Assert.True(southWest15.x < 0 && southWest15.y < 0);
        Assert.InRange(southWest16.y - 2 * southWest15.y, -3, 3);
    }

    [Fact]
    public void DecodePolyline_GoogleExample_StoresLngLat()
    {
        var segment = new RouteController.RouteSegment();
        var points = new List<Vector2>();
        string line = "_p~iF~ps|U_ulLnnqC_mqNvxq`@";
        // The line is passed by ref, and the decoded points are appended to the given list with
        // longitude in x and latitude in y.
        segment.decodePolyline(ref line, points);
        var expected = new[] { new Vector2(-120.2f, 38.5f), new Vector2(-120.95f, 40.7f), new Vector2(-126.453f, 43.252f) };
        Assert.Equal(3, points.Count);
        for (int i = 0; i < 3; i++)
        {
            // Each decoded point must match its listed pair within 1e-4 on both axes.
            Assert.InRange(points[i].x, expected[i].x - 1e-4f, expected[i].x + 1e-4f);
            Assert.InRange(points[i].y, expected[i].y - 1e-4f, expected[i].y + 1e-4f);
        }
    }

    [Fact]
    public void ReadJSONIntoPoints_OkAppendsEveryStepAndTakesName_NotOkLeavesNoPoints()
    {
        var segment = new RouteController.RouteSegment();
        var points = new List<Vector2> { new Vector2(1, 1) };
        segment.readJSONIntoPoints(Json("{'status':'OK','routes':[{'legs':[{'start_address':'55.7558,37.6173','steps':[" +
            "{'polyline':{'points':'_p~iF~ps|U_ulLnnqC_mqNvxq`@'}},{'polyline':{'points':'_p~iF~ps|U'}}]}]}]}"), points);
        // The list holds the first step's three points followed by the second step's one. That
        // makes points[2] the first step's last point and points[3] the second step's only point.
        Assert.Equal(4, points.Count);                 // the stale point is gone, both steps are in
        Assert.InRange(points[2].y, 43.2519f, 43.2521f);
        Assert.InRange(points[3].y, 38.4999f, 38.5001f);
        // The segment's name is taken from the leg's start_address.
        Assert.Equal("55.7558,37.6173", segment.name);

        // A status other than OK empties the list even though steps are present. It also leaves
        // the name from the earlier answer unchanged.
        segment.readJSONIntoPoints(Json("{'status':'ZERO_RESULTS','routes':[{'legs':[{'start_address':'x','steps':[{'polyline':{'points':'_p~iF~ps|U'}}]}]}]}"), points);
        Assert.Empty(points);
        Assert.Equal("55.7558,37.6173", segment.name);
    }

    [Fact]
    public void ReadPoints_KeepsKnownPin_ReusesOldPinForNewId_DestroysTheRest_SocketCountsWinOnlyWhenLarger()
    {
        LaunchWithPins();
        PinManager pm = scene.pinManager;
        // The data array is cloned before the read, so the old entries stay reachable after
        // readPoints replaces the array.
        PinManager.PinData[] before = (PinManager.PinData[])pm.pinDatas.Clone();
        PinManager.PinData booth1 = before.First(d => d.id == 1);
        PinAnimatorController pin1 = booth1.pin;
        PinManager.PinData reused = before.First(d => d.id != 1);   // the first old entry left over
        PinAnimatorController reusedPin = reused.pin;
        // The remaining old entries are neither kept nor reused, so their pins' GameObjects must
        // be destroyed.
        GameObject[] dropped = before.Where(d => d != booth1 && d != reused).Select(d => d.pin.gameObject).ToArray();

        scene.webProtocol.socketReceivedData[101] = 50;   // larger than REST's 5: wins
        scene.webProtocol.socketReceivedData[102] = 1;    // smaller than REST's 2: dropped
        // The answer holds booth 1 with interactions 101 and 102 and a new booth 7. Booth 7's id
        // is unknown, so it must take over a leftover entry.
        ReadPoints(Json("{'results':[" + Point(1, "Booth 1 Red Square", 37.6181, 55.7562, 5, 2, 101, 102) + "," +
            Point(7, "Booth 7 New", 37.6200, 55.7570, 3, 1, 701, 702) + "]}"));
        // The wait lets Unity carry out the deferred Destroy calls before the null checks below.
        Run("wait 0.1");

        Assert.Equal(2, pm.pinDatas.Length);
        Assert.Equal(2, pm.pins.Length);
        Assert.Same(booth1, pm.pinDatas.First(d => d.id == 1));
        // `pin1 == booth1.pin && pin1` uses Unity's object bool. The kept booth must keep the very
        // same pin, still alive.
        Assert.True(pin1 == booth1.pin && pin1);
        Assert.Equal(50f, booth1.donaldVotes);
        Assert.Equal(2f, booth1.hillaryVotes);
        // The REST total is 7, and the socket adds 50 - 5 = 45 on Donald's side, so the total is
        // 52.
        Assert.Equal(7 + 45, booth1.totalVotes);
        Assert.Equal(50, scene.webProtocol.socketReceivedData[101]);
        // A socket count that is not larger than the REST count is removed from the dictionary,
        // not only ignored.
        Assert.False(scene.webProtocol.socketReceivedData.ContainsKey(102));

        PinManager.PinData booth7 = pm.pinDatas.First(d => d.id == 7);
        // The new id reuses the first leftover data object and its pin, now filled with booth 7's
        // name, interaction ids and total of 3 + 1 = 4.
        Assert.Same(reused, booth7);
        Assert.True(booth7.pin == reusedPin && reusedPin);
        Assert.Equal("Booth 7 New", reusedPin.data.name);
        Assert.Equal(701, booth7.donaldInteractionId);
        Assert.Equal(4, booth7.totalVotes);
        // `go == null` is Unity's check for a destroyed object.
        Assert.All(dropped, go => Assert.True(go == null, "extra pin not destroyed"));
    }

    [Fact]
    public void ImmediateSocketUpdate_AppliesOnlyLargerCounts_AndRemembersTheLastChange()
    {
        LaunchWithPins();
        PinManager pm = scene.pinManager;
        PinManager.PinData booth2 = pm.pinDatas.First(d => d.id == 2);
        float donald = booth2.donaldVotes, hillary = booth2.hillaryVotes;
        int total = booth2.totalVotes;
        // Booth 2's interactions are 201 and 202. Hillary's side gets a count 5 higher and
        // Donald's a count 3 lower than the current counts.
        scene.webProtocol.socketReceivedData[202] = (int)hillary + 5;
        scene.webProtocol.socketReceivedData[201] = (int)donald - 3;

        pm.immediateSocketUpdatePins();
        // Only the larger count is applied, so the delta is 5 and the shaken pin is booth 2.
        // Donald's lower count leaves his votes as they were, and the total and lastTotalVibes
        // rise by 5.
        Assert.Equal(5, pm.lastDeltaVibes);
        Assert.Same(booth2.pin, pm.lastShakedPin);
        Assert.Equal(hillary + 5, booth2.hillaryVotes);
        Assert.Equal(donald, booth2.donaldVotes);
        Assert.Equal(total + 5, booth2.totalVotes);
        Assert.Equal(total + 5, pm.lastTotalVibes);

        pm.immediateSocketUpdatePins();   // the same counts again are not larger: nothing changes
        // The last-change fields are reset on each call, so a call that applies nothing leaves a
        // delta of 0 and no shaken pin.
        Assert.Equal(0, pm.lastDeltaVibes);
        Assert.Null(pm.lastShakedPin);
        Assert.Equal(hillary + 5, booth2.hillaryVotes);
        Assert.Equal(total + 5, booth2.totalVotes);
    }

    static PinManager.PinData Data(PinAnimatorController pin, float donald, float hillary, int total)
    {
        // Id, name and place are copied from the pin's current data, and only the counts and total
        // are set. Interaction ids keep their defaults.
        return new PinManager.PinData { id = pin.data.id, name = pin.data.name, lng = pin.data.lng, lat = pin.data.lat, donaldVotes = donald, hillaryVotes = hillary, totalVotes = total };
    }

    [Fact]
    public void PinInitData_EmptySignsDifferAndSameSignBranches()
    {
        LaunchWithPins();
        PinAnimatorController pin = Pin("Booth 1 Red Square");

        // A total of 0 with non-zero counts, and zero counts with a total of 4, must both show the
        // empty look. Either condition alone is enough.
        foreach (PinManager.PinData empty in new[] { Data(pin, 3, 1, 0), Data(pin, 0, 0, 4) })
        {
            pin.initData(empty);
            Assert.True(pin.bethefirstText.gameObject.activeSelf);
            Assert.False(pin.donaldIcon.gameObject.activeSelf || pin.hillaryIcon.gameObject.activeSelf);
            Assert.Equal(0.5f, pin.donaldVotesRing.fillAmount);
            Assert.Equal(0.5f, pin.hillaryVotesRing.fillAmount);
            Assert.Equal(pin.bethefirstColor, pin.donaldVotesRing.color);
            Assert.Equal(pin.bethefirstColor, pin.hillaryVotesRing.color);
            Assert.Equal(pin.bethefirstIconColor, pin.backgroundImage.color);
        }

        // Signs differ: the non-negative side takes the whole ring.
        pin.initData(Data(pin, 3, -1, 4));
        Assert.False(pin.bethefirstText.gameObject.activeSelf);
        Assert.Equal(1f, pin.donaldVotesRing.fillAmount);
        Assert.Equal(0f, pin.hillaryVotesRing.fillAmount);
        Assert.Same(pin.emotions[5], pin.donaldIcon.sprite);
        Assert.Same(pin.emotions[0], pin.hillaryIcon.sprite);
        Assert.True(pin.donaldIcon.gameObject.activeSelf && !pin.hillaryIcon.gameObject.activeSelf);
        Assert.Equal(pin.donaldBackgroundIconColor, pin.backgroundImage.color);

        // Booed more than twice as hard as the other is cheered: the booed side's colours show.
        pin.initData(Data(pin, -7, 2, 9));
        Assert.Equal(0f, pin.donaldVotesRing.fillAmount);
        Assert.Equal(1f, pin.hillaryVotesRing.fillAmount);
        Assert.Same(pin.emotions[3], pin.donaldIcon.sprite);
        Assert.True(pin.donaldIcon.gameObject.activeSelf && !pin.hillaryIcon.gameObject.activeSelf);

        // Same sign: rings by share, colours of the larger magnitude.
        pin.initData(Data(pin, 1, 3, 4));
        Assert.Equal(0.25f, pin.donaldVotesRing.fillAmount);
        Assert.Equal(0.75f, pin.hillaryVotesRing.fillAmount);
        Assert.Same(pin.emotions[2], pin.hillaryIcon.sprite);
        Assert.Same(pin.emotions[4], pin.donaldIcon.sprite);
        Assert.True(pin.hillaryIcon.gameObject.activeSelf && !pin.donaldIcon.gameObject.activeSelf);
        Assert.Equal(pin.hillaryBackgroundIconColor, pin.backgroundImage.color);
        Assert.Equal(pin.hillaryBackgroundColor, pin.leg.color);

        // Worked example: -6 and -2 out of 8 give rings of 0.75 and 0.25 by magnitude. Donald's
        // icon and background show, because 6 is larger than 2.
        pin.initData(Data(pin, -6, -2, 8));
        Assert.Equal(0.75f, pin.donaldVotesRing.fillAmount);
        Assert.Equal(0.25f, pin.hillaryVotesRing.fillAmount);
        Assert.True(pin.donaldIcon.gameObject.activeSelf && !pin.hillaryIcon.gameObject.activeSelf);
        Assert.Equal(pin.donaldBackgroundIconColor, pin.backgroundImage.color);
    }

    [Fact]
    public void PinOnClick_OpensInfoWithName_BarsFloorAtAQuarterOfTheMax()
    {
        LaunchWithPins();
        PinAnimatorController pin = Pin("Booth 1 Red Square");
        // Worked example: with a total of 8, both bars have a max of 8 and a floor of 8 / 4 = 2.
        // Hillary's 2 + 0.75 * -2 = 0.5 is raised to that floor.
        pin.initData(Data(pin, 4, -2, 8));
        pin.OnClick();
        Run("wait 0.3");
        PinManager pm = scene.pinManager;
        Assert.True(pm.pinInfo.gameObject.activeSelf);
        Assert.Equal("Booth 1 Red Square", pm.pinInfoName.text);
        Assert.Equal(8f, pm.pinInfoDonald.maxValue);
        Assert.Equal(5f, pm.pinInfoDonald.value);     // max(2, 2 + 0.75 * 4)
        Assert.Equal(8f, pm.pinInfoHillary.maxValue);
        Assert.Equal(2f, pm.pinInfoHillary.value);    // the floor: a quarter of 8
        Assert.Equal("4", pm.pinInfoDonaldText.text);
        Assert.Equal("-2", pm.pinInfoHillaryText.text);
    }

    [Fact]
    public void Intro_SpringsSettleOnTheOverSwipedPage_NeverBelowPageZero()
    {
        Launch();
        CustomSlider intro = scene.main.intro;
        WaitUntil(() => intro.gameObject.activeSelf && intro.pageIndex == 0);

        // A left-to-right swipe on page 0 has no page before it, so the slider springs back to 0
        // and settles there.
        Run("swipe 300 960 700 960");                  // back on page 0
        WaitUntil(() => intro.pageIndex == 0 && !intro.inputWasDetected);
        Run("wait 0.5");
        Assert.Equal(0f, intro.pageIndex);

        Run("swipe 700 960 340 960");                  // a flick of a third of a page
        WaitUntil(() => intro.pageIndex == 1);
        // The first dot follows the settled page 1.
        Assert.True(intro.dots[1].isOn);

        Run("swipe 400 960 550 960");                  // a slow drag back, less than overSwipeValue past half
        Assert.Equal(CustomSlider.OVERSWIPE_DIRECTION.WANTS_LEFT, intro.direction);
        WaitUntil(() => intro.pageIndex == 1);
        Run("wait 0.5");
        Assert.Equal(1f, intro.pageIndex);

        intro.pageIndex = 0.6f;                        // let go 0.4 back, wanting left
        intro.direction = CustomSlider.OVERSWIPE_DIRECTION.WANTS_LEFT;
        WaitUntil(() => intro.pageIndex == 0);
        // After settling on page 0, the intro must stay active, because only a page past the end
        // hides it.
        Assert.True(intro.dots[0].isOn && intro.gameObject.activeSelf);
    }

    [Fact]
    public void Slider_PastTheLastPageHidesOnlyWithExitPage()
    {
        Launch();
        CustomSlider intro = scene.main.intro;
        WaitUntil(() => intro.gameObject.activeSelf);
        Assert.False(scene["MapUI"].activeSelf);
        // Releasing at 2.35 while wanting right goes past the intro's last page, so the intro
        // hides and the map UI comes on.
        intro.pageIndex = 2.35f;
        intro.direction = CustomSlider.OVERSWIPE_DIRECTION.WANTS_RIGHT;
        WaitUntil(() => !intro.gameObject.activeSelf);
        Assert.True(scene["MapUI"].activeSelf);        // OnEndHide -> Main.init
        Assert.True(scene.pinManager.gameObject.activeSelf);

        CustomSlider info = scene.pinManager.pinInfo;  // one page, no exit page
        info.show();
        Run("wait 0.2");
        // The info slider has a single page and no exit page. Wanting right at 0.4 therefore
        // springs back to 0, and the slider stays shown.
        info.pageIndex = 0.4f;
        info.direction = CustomSlider.OVERSWIPE_DIRECTION.WANTS_RIGHT;
        WaitUntil(() => info.pageIndex == 0);
        Run("wait 0.3");
        Assert.Equal(0f, info.pageIndex);
        Assert.True(info.gameObject.activeSelf);
    }

    LineConstructor Line(params Vector2[] points)
    {
        // The scene's Route line is reused, and each call replaces its points before rebuilding.
        LineConstructor line = scene.Get<LineConstructor>("Route");
        line.points = new List<Vector2>(points);
        line.rebuild();
        return line;
    }

    [Fact]
    public void LineRebuild_CumulativeNormalisedDistances_CoincidentPointsStayZero()
    {
        Launch();
        // The pieces are 3 and 4 long, 7 in all, so the cumulative distances are 0, 3/7 and 1. The
        // second piece has an x scale of 4 and starts at (3, 0).
        LineConstructor line = Line(new Vector2(0, 0), new Vector2(3, 0), new Vector2(3, 4));
        float[] d = Field<float[]>(line, "distances");
        Assert.Equal(3, d.Length);
        Assert.Equal(0f, d[0]);
        Assert.InRange(d[1], 3f / 7 - 1e-5f, 3f / 7 + 1e-5f);
        Assert.Equal(1f, d[2]);
        List<GameObject> lines = Field<List<GameObject>>(line, "lines");
        Assert.Equal(2, lines.Count);
        Assert.InRange(lines[1].transform.localScale.x, 3.999f, 4.001f);
        Assert.Equal(new Vector3(3, 0, 0), lines[1].transform.localPosition);

        // Two coincident points give a total length of 0. Their distances must stay 0, with one
        // line piece and one edge per point.
        line = Line(new Vector2(2, 2), new Vector2(2, 2));
        d = Field<float[]>(line, "distances");
        Assert.Equal(new[] { 0f, 0f }, d);
        Assert.Single(Field<List<GameObject>>(line, "lines"));
        Assert.Equal(2, Field<List<GameObject>>(line, "edges").Count);
    }

    [Fact]
    public void LineProgress_ShowsUpToProgressWithPartialLine_PositionPicksItsSegment()
    {
        Launch();
        // This gives three pieces of length 4, 12 in all.
        LineConstructor line = Line(new Vector2(0, 0), new Vector2(4, 0), new Vector2(4, 4), new Vector2(8, 4));
        List<GameObject> edges = Field<List<GameObject>>(line, "edges"), lines = Field<List<GameObject>>(line, "lines");

        // A progress of 0.5 is 6 units along: the first piece is shown in full, the middle piece
        // at 2 of 4, and only the first two edges are active.
        line.updateProgress(0.5f);
        Assert.Equal(new[] { true, true, false, false }, edges.Select(e => e.activeSelf));
        Assert.Equal(new[] { true, true, false }, lines.Select(l => l.activeSelf));
        Assert.InRange(lines[0].transform.localScale.x, 3.999f, 4.001f);
        Assert.InRange(lines[1].transform.localScale.x, 1.999f, 2.001f);   // half of the middle piece

        // Worked example: (6, 4.5) falls beside the last piece at x 6, which is 2 of 4 along it.
        // That gives (4 + 4 + 2) / 12 ≈ 0.8333.
        line.updateProgress(new Vector2(6, 4.5f));      // beside the last piece, half way
        Assert.InRange(line.progress, 0.833f, 0.834f);
        Assert.Equal(new[] { true, true, true, false }, edges.Select(e => e.activeSelf));
        Assert.InRange(lines[2].transform.localScale.x, 1.999f, 2.001f);

        // Worked example: (4, 2) lies half way along the middle piece, so progress is (4 + 2) / 12
        // = 0.5 and the last piece is hidden.
        line.updateProgress(new Vector2(4, 2));         // on the middle piece
        Assert.InRange(line.progress, 0.4999f, 0.5001f);
        Assert.False(lines[2].activeSelf);

        // A point beyond the end clamps progress to 1 and shows the last piece in full.
        line.updateProgress(new Vector2(10, 4));        // past the end: clamped to the last point
        Assert.Equal(1f, line.progress);
        Assert.InRange(lines[2].transform.localScale.x, 3.999f, 4.001f);
    }

    void AssertUV(float x, float y, float w, float h, float sizeX, float sizeY, float angle, float scaleX, float scaleY)
    {
        var image = scene.cameraController.cameraRawImage;
        Rect uv = image.uvRect;
        float[] got = { uv.x, uv.y, uv.width, uv.height }, want = { x, y, w, h };
        // The uv rect is compared within 0.001 and the rotation within 0.01. The size and scale
        // must match exactly.
        for (int i = 0; i < 4; i++) Assert.InRange(got[i], want[i] - 0.001f, want[i] + 0.001f);
        Assert.Equal(new Vector2(sizeX, sizeY), image.rectTransform.sizeDelta);
        Assert.InRange(image.rectTransform.localRotation.eulerAngles.z, angle - 0.01f, angle + 0.01f);
        Assert.Equal(scaleX, image.rectTransform.localScale.x);
        Assert.Equal(scaleY, image.rectTransform.localScale.y);
    }

    [Fact]
    public void CameraUV_TallerOrWiderScreen_RotatedOrNot()
    {
        LaunchToMap();
        EngineHost.webCamRotationAngle = 270;           // 1280x720 frames shown upright are 720x1280
        scene.canvas.sizeDelta = new Vector2(1080, 2340);
        Run("tap ArButton");
        WaitUntil(() => scene.cameraController.cameraRawImage != null && scene.cameraController.cameraRawImage.texture != null);
        // Screen taller, rotated: 1080*1280 / (2340*720) of the frame kept, across v; 270 flips y.
        AssertUV(0, 0.0897f, 1, 0.8205f, 2340, 1080, 90, 1, -1);

        EngineHost.webCamRotationAngle = 90;            // screen wider, rotated: cut across u
        scene.canvas.sizeDelta = new Vector2(1080, 1440);
        scene.cameraController.updateUV();
        // Worked example: the rotated frame shows 720 wide by 1280 tall. 1440 * 720 / (1080 *
        // 1280) = 0.75 is kept across u, starting at 0.125.
        AssertUV(0.125f, 0, 0.75f, 1, 1440, 1080, 270, 1, 1);

        EngineHost.webCamRotationAngle = 0;             // screen taller, not rotated: cut across u; selfie mirrors x
        scene.canvas.sizeDelta = new Vector2(1080, 1920);
        scene.cameraController.deviceIndex = scene.cameraController.selfieCameraIndex;
        scene.cameraController.updateUV();
        // Worked example: the frame is 1280 by 720 with no rotation. (1080 / 1920) / (1280 / 720)
        // ≈ 0.3164 is kept across u, starting at (1 - 0.3164) / 2 ≈ 0.3418. The selfie camera
        // gives an x scale of -1.
        AssertUV(0.3418f, 0, 0.3164f, 1, 1080, 1920, 0, -1, 1);

        EngineHost.webCamFrameWidth = 720;              // screen wider, not rotated: cut across v; mirrored frames flip y
        EngineHost.webCamFrameHeight = 1280;
        EngineHost.webCamVerticallyMirrored = true;
        scene.cameraController.deviceIndex = 0;
        scene.canvas.sizeDelta = new Vector2(1080, 1440);
        scene.cameraController.updateUV();
        // Worked example: the frame is 720 by 1280 and the screen aspect is 0.75. 0.5625 / 0.75 =
        // 0.75 is kept across v, starting at 0.125. The vertically mirrored frame gives a y scale
        // of -1.
        AssertUV(0, 0.125f, 1, 0.75f, 1080, 1440, 0, 1, -1);
    }

    [Fact]
    public void SensorWarning_NoGyroscopeNoAccelerometer_NamesBoth()
    {
        LaunchToMap();
        EngineHost.supportsGyroscope = false;
        EngineHost.supportsAccelerometer = false;
        Run("tap ArButton", "wait 0.3");
        Assert.True(scene["SensorError"].activeSelf);
        string[] lines = scene.pinManagerTransform.errorMessageText.text.Split('\n');
        // The message has a header line followed by one line per missing sensor.
        Assert.Equal(3, lines.Length);
        Assert.Contains("Гироскоп", lines[1]);
        Assert.Contains("Акселерометр", lines[2]);
        Assert.Equal(1, scene.pinManagerTransform.mode);  // accelerometer and compass without a gyroscope
    }

    [Fact]
    public void SensorWarning_ZeroCompass_MagnetometerOnlyAfterTimeout_ReadingResetsTheTimer()
    {
        LaunchToMap();
        Vector3 compass = EngineHost.compassRawVector;
        EngineHost.compassRawVector = Vector3.zero;
        // A zero compass reading alone shows no warning within 1.5.
        Run("tap ArButton", "wait 1.5");
        Assert.False(scene["SensorError"].activeSelf);
        EngineHost.compassRawVector = compass;
        Run("wait 0.2");
        EngineHost.compassRawVector = Vector3.zero;
        Run("wait 1.5");
        Assert.False(scene["SensorError"].activeSelf);  // 3.2 s of zeros in all, but a reading came between
        Run("wait 1");
        // After 2.5 of zeros since the last real reading, the magnetometer line appears. The
        // timeout therefore lies between 1.5 and 2.5.
        Assert.True(scene["SensorError"].activeSelf);
        string[] lines = scene.pinManagerTransform.errorMessageText.text.Split('\n');
        Assert.Equal(2, lines.Length);
        Assert.Contains("Магнетометр", lines[1]);
    }

    RouteController.RouteSegment Segment(double fromLat, int waypoints = 0)
    {
        // Every segment walks from the map centre's longitude and the given latitude to booth 1.
        // Each waypoint repeats that end point.
        var segment = new RouteController.RouteSegment { controller = scene.routeController, mode = RouteController.RouteTravelMode.walking };
        segment.startPoint = new[] { CentreLng, fromLat };
        segment.endPoint = new[] { 37.6181, 55.7562 };
        for (int i = 0; i < waypoints; i++) segment.wayPoints.Add(new Vector2(37.6181f, 55.7562f));
        return segment;
    }

    [Fact]
    public void RouteSegments_FailedRequestIsError_InvalidIsReadyWithoutPoints_LoopEndsEmpty()
    {
        Launch();
        RouteController rc = scene.routeController;
        // One segment is valid, one carries 1000 waypoints, and one starts at latitude 100.
        RouteController.RouteSegment ok = Segment(CentreLat), failed = Segment(CentreLat, 1000), invalid = Segment(100);
        ok.initialize();
        failed.initialize();   // a request line of some 15 KB: the server refuses it
        invalid.initialize();  // latitude 100: the directions service answers INVALID_REQUEST
        Assert.Equal(RouteController.SegmentStatus.LOADING, failed.status);
        // All three segments are in loadingSegments at once, before any answer arrives.
        Assert.Equal(3, rc.loadingSegments.Count);
        WaitUntil(() => rc.loadingSegments.Count == 0, 10);

        Assert.Equal(RouteController.SegmentStatus.READY, ok.status);
        // The good segment gets two points, and its name is taken from the start address.
        Assert.Equal(2, ok.subPoints.Count);
        Assert.Equal("55.7558,37.6173", ok.name);
        Assert.Equal(RouteController.SegmentStatus.ERROR, failed.status);
        Assert.Empty(failed.subPoints);
        Assert.Equal(RouteController.SegmentStatus.READY, invalid.status);
        Assert.Empty(invalid.subPoints);
        // An INVALID_REQUEST answer counts as ready, with no points and the name "unknown".
        Assert.Equal("unknown", invalid.name);

        ok.initialize();       // a ready segment is not loaded again; a failed one is
        failed.initialize();
        Assert.Equal(RouteController.SegmentStatus.READY, ok.status);
        Assert.Equal(RouteController.SegmentStatus.LOADING, failed.status);
        Assert.Equal(new[] { failed }, rc.loadingSegments);
        WaitUntil(() => rc.loadingSegments.Count == 0, 10);
        Assert.Equal(RouteController.SegmentStatus.ERROR, failed.status);

        // The controller turned off and on while a segment loads.
        RouteController.RouteSegment late = Segment(CentreLat);
        // The controller is switched off and on while this segment is still loading. The segment
        // must still finish READY.
        late.initialize();
        rc.gameObject.SetActive(false);
        rc.gameObject.SetActive(true);
        WaitUntil(() => rc.loadingSegments.Count == 0, 10);
        Assert.Equal(RouteController.SegmentStatus.READY, late.status);
    }

    [Fact]
    public void GeoPoints_LatestQueryWins_NoBoothsThereRemovesEveryPin()
    {
        LaunchWithPins();
        GameObject[] old = scene.pinManager.pins.Select(p => p.gameObject).ToArray();
        // The first query has a radius of 50 around the centre. The second, asked while the first
        // is busy, must be the one that finally applies.
        scene.webProtocol.getGeoPoints(CentreLng, CentreLat, 50);
        Assert.True(scene.webProtocol.geoPointRequestBusy());
        scene.webProtocol.getGeoPoints(37.0, 55.0, 0.01);   // asked while busy: the loop asks again
        WaitUntil(() => scene.pinManager.pinDatas.Length == 0 && !scene.webProtocol.geoPointRequestBusy(), 10);
        Run("wait 0.1");
        Assert.Empty(scene.pinManager.pins);
        // The stored longitude is the second query's 37.0, and the empty answer leaves no pins
        // under Pins.
        Assert.Equal(37.0, scene.webProtocol.lng);
        Assert.All(old, go => Assert.True(go == null, "pin not removed"));
        Assert.Empty(scene["Pins"].GetComponentsInChildren<PinAnimatorController>());
    }

    [Fact]
    public void Stats_UnknownIdsOrFailedPost_LeaveTotalsZero_PinShowsBeTheFirst()
    {
        LaunchWithPins();
        // The {0} and {1} placeholders are filled with Replace, because the braces of the JSON
        // would break string.Format.
        string booth = "{'results':[{'id':9,'name':'Booth 9 Nowhere','location':{'x':37.6175,'y':55.7559},'targets':[{'interactions':[" +
            "{'id':{0},'name':'Donald Trump'},{'id':{1},'name':'Hillary Clinton'}]}]}]}";
        JSONNode unknown = Json(booth.Replace("{0}", "9101").Replace("{1}", "9102"));
        // Interaction ids the server does not know leave every count at "0". The ids themselves
        // are still copied into the point.
        Drive(scene.webProtocol.loadInteractions(unknown));
        JSONNode point = unknown["results"][0];
        Assert.Equal("0", point["donaldVotes"].Value);
        Assert.Equal("0", point["totalVotes"].Value);
        Assert.Equal("9102", point["hillaryInteractionId"].Value);

        // A phone whose culture writes minus as U+2212 (as Swedish does) sends an unreadable body for a
        // negative id; the server answers 400, so even the known 101 gets no total.
        JSONNode failing = Json(booth.Replace("{0}", "101").Replace("{1}", "-102"));
        CultureInfo culture = CultureInfo.CurrentCulture, minus = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        minus.NumberFormat.NegativeSign = "\u2212";
        // The routine is created before the culture is switched and advanced once under it, so
        // only its first step runs with the U+2212 minus. The finally block restores the culture
        // even if that step throws.
        IEnumerator routine = scene.webProtocol.loadInteractions(failing);
        CultureInfo.CurrentCulture = minus;
        try { routine.MoveNext(); } finally { CultureInfo.CurrentCulture = culture; }
        Drive(routine);
        point = failing["results"][0];
        Assert.Equal("0", point["donaldVotes"].Value);
        Assert.Equal("0", point["hillaryVotes"].Value);
        Assert.Equal("0", point["totalVotes"].Value);
        Assert.Equal("101", point["donaldInteractionId"].Value);

        // Feeding the failed point to readPoints gives a pin with a total of 0, which shows the
        // be-the-first text.
        ReadPoints(failing);
        PinAnimatorController pin = Pin("Booth 9 Nowhere");
        Assert.Equal(0, pin.data.totalVotes);
        Assert.True(pin.bethefirstText.gameObject.activeSelf);
    }
}
