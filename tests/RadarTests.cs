/*
 * Checks the entrance radar. A scan draws a trail to the chosen door, places a beacon, shows a
 * distance toast and adds a scan node, and then all of these fade. Held scans are rate-limited,
 * players who are close or indoors get no pulse, and the door is found as the main entrance, the
 * fire exit, by name, or as the nearest.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DungeonSizeLimiter.Radar;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

public class RadarTests : World
{
    private LineRenderer Trail => PulseTrailRenderer.Instance.GetComponent<LineRenderer>();
    /// <summary>
    /// The trail's last point, at the door.
    /// </summary>
    private Vector3 TrailEnd => Trail.GetPosition(Trail.positionCount - 1);
    private string Toast => GameObject.Find("ToastBody").GetComponent<TextMeshProUGUI>().text;

    private void Scan()
    {
        S.Hud.PingScan_performed();
        Host.Frame(S, 2);
    }

    [Fact]
    public void Radar_ScanDrawsTrailBeaconAndToastThenFades()
    {
        Load();
        PlacePlayer(0f, 0f);
        Scan();

        Assert.True(Trail.enabled);
        // With the player at the origin and the main entrance at z = 40, the trail ends 0.2 above
        // the door and the toast reads 40m.
        Assert.Equal(new Vector3(0f, 0.2f, 40f), TrailEnd);
        GameObject beacon = GameObject.Find("GuidedCompany_EntranceBeacon");
        Assert.Equal(40f, beacon.transform.position.z);
        Assert.Equal("Main Entrance: 40m", Toast);
        Assert.Contains(EntranceManager.ActiveScanNode, Traverse.Create(S.Hud).Field("nodesOnScreen").GetValue<List<ScanNodeProperties>>());
        S.Player.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
        // Even when the player faces away from the door, the entrance node counts as visible while
        // the pulse lasts.
        Assert.False(S.Hud.NodeIsNotVisible(EntranceManager.ActiveScanNode, 0));

        Host.Frame(S, 60);
        // At 60 frames the beacon still shines at 1.8; by 120 it is dimming, and by 150 the pulse,
        // trail, beacon and node are all gone.
        Assert.Equal(1.8f, beacon.GetComponent<Light>().intensity, 3);
        Host.Frame(S, 60);
        Assert.InRange(beacon.GetComponent<Light>().intensity, 0.1f, 1.79f);
        Host.Frame(S, 30);
        Assert.False(PulseTrailRenderer.Instance.IsPulsing);
        Assert.False(Trail.enabled);
        Assert.False(beacon.activeSelf);
        Assert.True(S.Hud.NodeIsNotVisible(EntranceManager.ActiveScanNode, 0));
    }

    [Fact]
    public void Radar_HeldScanPulsesAtMostEvery045Seconds()
    {
        Load();
        PlacePlayer(0f, 0f);
        Scan();
        Host.Frame(S, 12);
        S.Hud.PingScan_performed();
        Host.Frame(S, 2);
        // A second ping 14 frames after the first starts no new pulse, but one 20 frames later
        // does.
        Assert.Single(Regex.Matches(Log.ToString(), "triggering radar pulse"));

        Host.Frame(S, 20);
        Scan();
        Assert.Equal(2, Regex.Matches(Log.ToString(), "triggering radar pulse").Count);
    }

    [Fact]
    public void Radar_NoPulseWithin3mOfTheDoor()
    {
        Load();
        PlacePlayer(0f, 38f);
        Scan();
        // Starting at z = 38, the player is 2 m from the door at 40, inside the 3 m limit.
        Assert.False(PulseTrailRenderer.Instance.IsPulsing);
    }

    [Fact]
    public void Radar_EnteringTheFacilityStopsThePulse()
    {
        Load();
        PlacePlayer(0f, 0f);
        Scan();
        S.Player.isInsideFactory = true;
        Host.Frame(S);
        Assert.False(PulseTrailRenderer.Instance.IsPulsing);
        Assert.False(Trail.enabled);
    }

    [Fact]
    public void Radar_FindsMainThenOtherEntranceThenByNameOnEachNewLevel()
    {
        Load();
        PlacePlayer(0f, 0f);
        Scan();
        Assert.Equal(40f, TrailEnd.z);

        Object.Destroy(S.MainEntrance.gameObject);
        S.Round.GenerateNewFloor();
        Host.Frame(S, 60);
        Scan();
        // With the main entrance destroyed, the fire exit at (25, 0, 0) is targeted; with both
        // gone, a plain object named MainEntrance at z = -30 is found next.
        Assert.Equal(new Vector3(25f, 0.2f, 0f), TrailEnd);

        Object.Destroy(S.FireExit.gameObject);
        new GameObject("MainEntrance").transform.position = new Vector3(0f, 0f, -30f);
        S.Round.GenerateNewFloor();
        Host.Frame(S, 60);
        Scan();
        Assert.Equal(new Vector3(0f, 0.2f, -30f), TrailEnd);
        Assert.Equal("Main Entrance: 30m", Toast);
    }

    [Fact]
    public void Radar_NearestEntranceModeTargetsNearestDoorAndToastKeepsIt()
    {
        Load("[EntranceRadar]\nTargetMode = NearestEntrance\n");
        PlacePlayer(0f, 0f);
        Scan();
        Host.Frame(S, 10);

        Assert.Equal(new Vector3(25f, 0.2f, 0f), TrailEnd);
        // The fire exit at 25 m is nearer than the main entrance at 40 m, yet the toast still
        // labels it Main Entrance.
        Assert.Equal("Main Entrance: 25m", Toast);
    }
}
