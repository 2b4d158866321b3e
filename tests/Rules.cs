/*
 * Tests Anchor's choice of the rearmost scout, its search for a free spot beside a scout, and its
 * ahead distance. Each test first calls Level.Fresh, which resets the level and clears the
 * captured log. It then places scouts with Host.Scout and builds hazards from plain game objects
 * before checking the result. Host.Frames advances time and names the scouts treated as standing
 * during that span, and the standing overload of Rearmost reads that state.
 */
using System.Collections.Generic;
using Peak;
using UnityEngine;
using Xunit;

namespace TORBEVIK.Tests;

public class Rules
{
    // Front stands 50 from the campfire and Rear 70; each rule takes Rear out of the running or leaves it in
    [Theory]
    [InlineData("dead", "Front")]
    [InlineData("passed out", "Front")]
    [InlineData("bot", "Front")]
    [InlineData("ghost", "Front")]
    [InlineData("carried", "Front")]
    [InlineData("warping", "Front")]
    [InlineData("void", "Front")]
    [InlineData("silent", "Front")]
    [InlineData("fog", "Front")]
    [InlineData("closing fog", "Front")]
    [InlineData("gloom", "Front")]
    [InlineData("rising gloom", "Front")]
    [InlineData("rising lava", "Front")]
    [InlineData("lava pool", "Front")]
    [InlineData("kiln lava", "Rear")]
    [InlineData("idle lava", "Rear")]
    public void RearmostPassesOverScoutsThatCannotBeAnchors(string rule, string expected)
    {
        // Fresh must run before any scout is placed, or the scouts would land in the level left by
        // the test before.
        Level.Fresh("Front", "Rear");
        Character front = Host.Scout("Front", 0f, 0f, 0f), rear = Host.Scout("Rear", 0f, 0f, -20f);
        switch (rule)
        {
            case "dead": rear.data.dead = true; break;
            case "passed out": rear.data.passedOut = true; break;
            case "bot": rear.isBot = true; break;
            case "ghost": rear.Ghost = rear.gameObject.AddComponent<PlayerGhost>(); break;
            case "carried": rear.data.isCarried = true; break;
            case "warping": rear.warping = true; break;
            case "void": rear.transform.position = new Vector3(0f, 4001f, -20f); break;
            case "silent": Host.Frames(3.5f, front); break;
            case "fog": Fog(24f, 0f); break;
            case "closing fog": Fog(27f, 0.5f); break;
            // Plain gloom puts the field at Rear's head height now. Rising gloom puts it 30 lower,
            // which the riser's climb during the lead time brings up to Rear.
            case "gloom": Riser(LavaRising.RisingFieldType.Gloom, rear.Head.y, -100f); break;
            case "rising gloom": Riser(LavaRising.RisingFieldType.Gloom, rear.Head.y - 30f, -100f); break;
            // Rear drops to y -3, only 2 above a surface at -5 that climbs 30 in the lead time.
            case "rising lava": rear.transform.position = new Vector3(0f, -3f, -20f); Riser(LavaRising.RisingFieldType.Lava, 100f, -5f); break;
            default:
                // The 4-wide pool sits under Rear. Kiln and disabled pools still leave Rear in the
                // running.
                Lava pool = Host.Box(0f, -0.5f, -20f, 4f, 1f, 4f).AddComponent<Lava>();
                pool.isKiln = rule == "kiln lava";
                pool.enabled = rule != "idle lava";
                break;
        }
        // The how text is taken only to satisfy the out parameter and is not checked.
        Assert.Equal(expected, Plugin.Name(Anchor.Rearmost(null, null, out string how)));
        // Only a working, non-kiln pool should put Rear's name in the lava note.
        Assert.Equal(rule == "lava pool", Anchor.LavaNote().Contains("'Rear'"));
    }

    // the fog sphere is centred on Front, so Rear is 20 from its middle
    private static void Fog(float size, float speed)
    {
        // isMoving follows speed, so size 24 gives a still sphere and size 27 a shrinking one.
        OrbFogHandler fog = new GameObject("Fog").AddComponent<OrbFogHandler>();
        fog.isMoving = speed > 0f;
        fog.speed = speed;
        GameObject sphere = new GameObject("Fog sphere");
        sphere.transform.SetParent(fog.transform);
        FogSphere s = sphere.AddComponent<FogSphere>();
        s.ENABLE = 1f;
        s.fogPoint = new Vector3(0f, 1f, 0f);
        s.currentSize = size;
    }

    // a riser 200 from surface to top with 100 s to go climbs 30 in the lead time; its gloom field sits over Rear
    private static void Riser(LavaRising.RisingFieldType type, float fieldY, float surfaceY)
    {
        // A 200 climb over a travel time of 100 gives 2 per second, so a 30 rise means a lead time
        // of 15 s.
        LavaRising riser = new GameObject("Riser").AddComponent<LavaRising>();
        riser.risingFieldType = type;
        riser.started = true;
        riser.travelTime = 100f;
        riser.lava = new GameObject("Surface").transform;
        riser.lava.position = new Vector3(0f, surfaceY, 0f);
        riser.topTransform = new GameObject("Top").transform;
        riser.topTransform.position = new Vector3(0f, surfaceY + 200f, 0f);
        GameObject field = new GameObject("Gloom");
        field.transform.position = new Vector3(0f, fieldY, -20f);
        field.transform.SetParent(riser.transform);
        // Radius 1 keeps the field's reach close to its own position, so only its height decides
        // whether Rear is inside.
        field.AddComponent<StatusFieldGloom>().radius = 1f;
    }

    [Theory]
    [InlineData(true, "Far")]
    [InlineData(false, "Low")]
    public void RearmostIsFurthestFromTheCampfireElseTheLowest(bool campfire, string expected)
    {
        Level.Fresh("Far", "Low");
        // Without the campfire the order falls back to height: Low at y -3 beats Far at y 3, even
        // though Far is 30 further back.
        if (!campfire) Object.Destroy(Host.Fire);
        Host.Scout("Far", 0f, 3f, -30f);
        Host.Scout("Low", 0f, -3f, 0f);
        Assert.Equal(expected, Plugin.Name(Anchor.Rearmost(null, null, out string how)));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AScoutStandingOnTheMapForASecondWinsTheStandingRule(bool rearOverNoMap)
    {
        Level.Fresh("Front", "Rear");
        Character front = Host.Scout("Front", 0f, 0f, 0f), rear = Host.Scout("Rear", 0f, 0f, -20f);
        // grounded with no map below, as on another scout's head; else grounded for half a second only
        if (rearOverNoMap) rear.transform.position = new Vector3(100f, 1f, -20f);
        // When false, Rear is named only in the last 0.5 s, short of the one second needed. When
        // true, Rear stands for the full 1.5 s, but at x 100 with no map under it.
        Host.Frames(1f, rearOverNoMap ? new Character[] { front, rear } : new Character[] { front });
        Host.Frames(0.5f, front, rear);
        Assert.Same(front, Anchor.Rearmost(null, null, true, Time.time, out string how));
    }

    [Fact]
    public void WithNoOneStandingTheOverloadStillFindsOneAndSkipIsHonoured()
    {
        Level.Fresh("Front", "Rear");
        Character front = Host.Scout("Front", 0f, 0f, 0f), rear = Host.Scout("Rear", 0f, 0f, -20f);
        // No scout is named during these frames, so nobody counts as standing.
        Host.Frames(1.5f);
        string how;
        // The standing overload finds no one. The plain overload still returns Rear, and a skip
        // set holding Rear moves the choice to Front.
        Assert.Null(Anchor.Rearmost(null, null, true, Time.time, out how));
        Assert.Same(rear, Anchor.Rearmost(null, null, out how));
        Assert.Same(front, Anchor.Rearmost(null, new HashSet<Character> { rear }, out how));
    }

    [Fact]
    public void AWallOnOneSideLeavesThatSideOut()
    {
        Level.Fresh("Anchor");
        Character anchor = Host.Scout("Anchor", 0f, 0f, 0f);
        // The wall spans x 0.8 to 1.8 beside the anchor. The loop repeats because spots can differ
        // per call, and each one must land on the open side.
        Host.Box(1.3f, 1.5f, 0f, 1f, 3f, 10f);
        for (int i = 0; i < 8; i++)
        {
            Vector3 spot;
            Assert.True(Anchor.FindSpot(anchor, null, out spot));
            Assert.True(spot.x < 0.5f, spot.ToString());
        }
    }

    [Theory]
    [InlineData("step")]
    [InlineData("edge")]
    [InlineData("roof")]
    [InlineData("body")]
    [InlineData("lava")]
    [InlineData("void")]
    public void FindSpotRejectsSpotsThatAreNotSafe(string around)
    {
        Level.Fresh("Anchor");
        float feet = 0f;
        switch (around)
        {
            // on a pillar 1.6 above the ground round it
            case "step": Host.Box(0f, 0.8f, 0f, 1f, 1.6f, 1f); feet = 1.6f; break;
            // The ground is replaced by a 2 by 2 block, so every ring spot hangs over a drop.
            case "edge": Object.Destroy(Host.Ground); Host.Box(0f, -0.5f, 0f, 2f, 1f, 2f); break;
            // a roof 2.05 up, just above a body
            case "roof": Host.Box(0f, 2.3f, 0f, 20f, 0.5f, 20f); break;
            // thin slats at head height, 0.5 apart
            case "body": for (int i = -10; i <= 10; i++) Host.Box(0f, 1.725f, i * 0.5f, 20f, 0.35f, 0.05f); break;
            // Only the lava case should bump the lava counter; the other cases fail for other
            // reasons.
            case "lava": Host.Ground.AddComponent<Lava>(); break;
            case "void": Object.Destroy(Host.Ground); break;
        }
        Character anchor = Host.Scout("Anchor", 0f, feet, 0f);
        Assert.False(Anchor.FindSpot(anchor, null, out Vector3 spot));
        Assert.Equal(around == "lava", Anchor.SpotsOverLava > 0);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ASpotNearALivingScoutIsTaken(bool crowdDead)
    {
        Level.Fresh("Anchor");
        Character anchor = Host.Scout("Anchor", 0f, 0f, 0f);
        // This fills an 11 by 11 grid 0.6 apart around the anchor. A living crowd blocks every
        // spot, while a dead one blocks none.
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
                if (x != 0 || z != 0) Host.Scout("Crowd", x * 0.6f, 0f, z * 0.6f).data.dead = crowdDead;
        Assert.Equal(crowdDead, Anchor.FindSpot(anchor, null, out Vector3 spot));
    }

    [Fact]
    public void AheadMetersIsPositiveBehindTheAnchorAndNegativePastIt()
    {
        Level.Fresh("Ahead", "Rear");
        Character ahead = Host.Scout("Ahead", 0f, 0f, 0f), rear = Host.Scout("Rear", 0f, 0f, -20f);
        // Precision 1 compares to one decimal place. The first argument is 20 ahead of the second,
        // giving +20, and swapping them gives -20.
        Assert.Equal(20f, Anchor.AheadMeters(ahead, rear), 1);
        Assert.Equal(-20f, Anchor.AheadMeters(rear, ahead), 1);
    }
}
