using Photon.Pun;
using UnityEngine;
using Xunit;

namespace TORBEVIK.Tests;

public class Jobs
{
    [Fact]
    public void LoadingThePluginHooksThePacketHandler()
    {
        Level.Fresh("Talker", "Quiet");
        Character talker = Host.Scout("Talker", 0f, 0f, 0f);
        Host.Scout("Quiet", 3f, 0f, 0f);
        Host.Frames(4f, talker);
        Assert.Equal("'Quiet' 4s", Anchor.SilentPlayers(null, Time.time));
    }

    [Fact]
    public void AJoinerIsMovedOnceToTheGroundBesideTheRearmostStandingScout()
    {
        Level.Fresh("Anchor");
        Character anchor = Host.Scout("Anchor", 0f, 0f, 0f);
        Host.Frames(1.2f, anchor);
        Character first = Host.Joiner("First", 0f, -40f), second = Host.Joiner("Second", 5f, -40f);
        Host.Frames(0.05f, anchor);
        foreach (Character joiner in new Character[] { first, second })
        {
            Vector3 gap = joiner.Center - anchor.Center;
            Assert.InRange(new Vector3(gap.x, 0f, gap.z).magnitude, 1.09f, 2.91f);
            Assert.Equal(1.25f, joiner.Center.y, 3);
        }
        Assert.True(Vector3.Distance(first.Center, second.Center) >= 0.9f);
        Assert.Contains("'First' placed beside 'Anchor'", Level.Log.ToString());
        first.transform.position = new Vector3(0f, 1f, -40f);
        Host.Frames(0.5f, anchor);
        Assert.Equal(-40f, first.Center.z);
    }

    [Fact]
    public void OnAClientThatIsNotMasterNothingMoves()
    {
        Level.Fresh("Anchor");
        Character anchor = Host.Scout("Anchor", 0f, 0f, 0f);
        PhotonNetwork.IsMasterClient = false;
        Character joiner = Host.Joiner("Joiner", 0f, -40f);
        Host.Frames(1.2f, anchor);
        Assert.Equal(-40f, joiner.Center.z);
    }

    [Theory]
    [InlineData(false, 3.5f)]
    [InlineData(true, 3f)]
    public void WithNoFreeSpotJoinersAreRaisedAboveTheAnchorAndFanOut(bool ceiling, float height)
    {
        Level.Fresh("Anchor");
        // a floor over the void, walled in close round the anchor
        Object.Destroy(Host.Ground);
        Host.Box(0f, -0.5f, 0f, 2.5f, 1f, 2.5f);
        Host.Box(1f, 1f, 0f, 0.5f, 2f, 2.5f);
        Host.Box(-1f, 1f, 0f, 0.5f, 2f, 2.5f);
        Host.Box(0f, 1f, 1f, 2.5f, 2f, 0.5f);
        Host.Box(0f, 1f, -1f, 2.5f, 2f, 0.5f);
        if (ceiling) Host.Box(0f, 4.25f, 0f, 10f, 0.5f, 10f);
        Character anchor = Host.Scout("Anchor", 0f, 0f, 0f);
        Host.Frames(1.2f, anchor);
        Character first = Host.Joiner("First", 0f, -20f), second = Host.Joiner("Second", 5f, -20f);
        Host.Frames(0.05f, anchor);
        Assert.Equal(new Vector3(0f, height, 0f).ToString(), first.Center.ToString());
        Assert.Equal(1.2f, Vector3.Distance(first.Center, second.Center), 3);
        Assert.Contains("'Second' placed beside 'Anchor'", Level.Log.ToString());
        Assert.Contains("forced", Level.Log.ToString());
    }

    [Fact]
    public void WithNoScoutToAnchorToTheJoinerStays()
    {
        Level.Fresh("Gone");
        Host.Scout("Gone", 0f, 0f, 0f).data.dead = true;
        Character joiner = Host.Joiner("Joiner", 0f, -40f);
        Host.Frames(0.05f);
        Assert.Equal(-40f, joiner.Center.z);
        Assert.Contains("'Joiner' joined: no scout can be an anchor", Level.Log.ToString());
    }

    [Fact]
    public void ASceneLoadForgetsHandedOutSpotsAndPacketTimes()
    {
        Level.Fresh("Talker");
        Character talker = Host.Scout("Talker", 0f, 0f, 0f);
        Host.Frames(0.1f, talker);
        Vector3 spot;
        int given = 0;
        while (given < 50 && Anchor.FindSpot(talker, null, out spot)) given++;
        Assert.InRange(given, 1, 49);
        Host.Frames(1.5f);
        Host.Level("Talker");
        talker = Host.Scout("Talker", 0f, 0f, 0f);
        Assert.True(Anchor.FindSpot(talker, null, out spot));
        Host.Frames(2f);
        Assert.Equal("", Anchor.SilentPlayers(null, Time.time));
    }
}
