using System.Collections.Generic;
using System.Reflection;
using Zorro.Core;
using UnityEngine;
using HarmonyLib;
using Photon.Pun;
using BepInEx.Logging;

namespace TORBEVIK;

internal static class Anchor
{
    // --- packet-driven liveness: an inactive client stops sending sync packets
    private static readonly Dictionary<int, float> _lastPacket = new Dictionary<int, float>();
    private static readonly Dictionary<int, float> _lastGroundPacket = new Dictionary<int, float>();

    // --- placement geometry and placement memory ---
    internal const float LEAD = 15f;
    private const float FOG_MARGIN = 5f;
    private const float VOID_Y = 4000f;
    private const float GROUND_HOLD = 1f;
    private const float REVIVE_HEIGHT = 2.5f;
    private const float GROUND_RAY = 8f;
    private const float SILENT = 3f;
    private const float GROUND_GRACE = 0.35f;
    // height above the lava's transform below which a point counts as in the lava
    internal const float LAVA_CLEAR = 3f;
    private const float LAVA_SCAN = 2f;
    private const int SPOT_DIRECTIONS = 12;
    private const float SPOT_CHEST_UP = 0.2f;
    private const float SPOT_PROBE_RADIUS = 0.3f;
    private const float SPOT_BODY_RADIUS = 0.35f;
    private const float SPOT_EDGE = 0.7f;
    private const float SPOT_MAX_STEP = 0.6f;
    private const float SPOT_SLOPE_PER_UNIT = 0.4f;
    private const float SPOT_BODY_FLOOR = 0.35f;
    /// <summary>
    /// A normal y of at least 0.77 limits ground to slopes of about 40° or less.
    /// </summary>
    private const float SPOT_MIN_NORMAL_Y = 0.77f;
    private const float SPOT_HEAD_EXTRA = 0.4f;
    private const float SPOT_LIFT = 0.25f;
    private const float SPOT_PERSON_GAP = 0.9f;
    private static readonly float[] SpotRadii = new float[] { 1.1f, 1.6f, 2.2f };
    private static float _spreadResetAt;
    private static int _spreadIndex;
    private static int _spotAngleIndex;
    private static FogSphere _sphere;
    private static OrbFogHandler _sphereOwner;
    private static float _notesSince;
    private static bool _hooked;
    private static readonly Dictionary<int, float> _groundedSince = new Dictionary<int, float>();
    private static readonly List<Vector3> _recentSpots = new List<Vector3>();

    private static float _nextLavaScan;
    private static MethodInfo _lavaOutside;
    private static readonly List<Lava> _lavas = new List<Lava>();
    private static readonly object[] _lavaArg = new object[1];
    internal static string LavaSkipped = "";
    internal static int SpotsOverLava;

    internal static void Reset()
    {
        _groundedSince.Clear();
        _recentSpots.Clear();
        _sphere = null;
        _sphereOwner = null;
        _lastPacket.Clear();
        _lastGroundPacket.Clear();
        // Characters not yet heard from are timed for silence from this moment.
        _notesSince = Time.time;
        _lavas.Clear();
        _nextLavaScan = 0f;
        LavaSkipped = "";
        SpotsOverLava = 0;
    }

    // the lava's own bounds test decides whether a point lies inside it
    internal static bool HookLava()
    {
        try { _lavaOutside = AccessTools.Method(typeof(Lava), "OutsideBounds", new System.Type[] { typeof(Vector3) }); }
        catch { _lavaOutside = null; }
        return _lavaOutside != null;
    }

    // a Lava that is merely inactive under a parked segment belongs to no pool
    private static bool AtLava(Vector3 p)
    {
        // Without the bounds method, no point ever counts as lava.
        if (_lavaOutside == null) return false;
        float t = Time.unscaledTime;
        if (t >= _nextLavaScan)
        {
            // The lava list is rebuilt at most every LAVA_SCAN (2 s) of unscaled time, and Kiln
            // lava is left out.
            _nextLavaScan = t + LAVA_SCAN;
            _lavas.Clear();
            Lava[] found = Object.FindObjectsByType<Lava>(FindObjectsSortMode.None);
            for (int i = 0; i < found.Length; i++)
                if (found[i] != null && !found[i].isKiln) _lavas.Add(found[i]);
        }
        for (int i = 0; i < _lavas.Count; i++)
        {
            try
            {
                Lava lava = _lavas[i];
                if (lava == null || !lava.isActiveAndEnabled) continue;
                // well above the lava surface is clear regardless of its bounds
                if (p.y >= lava.transform.position.y + LAVA_CLEAR) continue;
                // One shared argument array is reused, so no array is allocated per test.
                _lavaArg[0] = p;
                if ((bool)_lavaOutside.Invoke(lava, _lavaArg)) continue;
                return true;
            }
            catch { }
        }
        return false;
    }

    internal static string LavaNote()
    {
        if (LavaSkipped.Length <= 0) return "";
        return " (" + LavaSkipped + " in or right above the lava)";
    }

    // --- the host's OnDataReceived gets the sync packets; a character whose packets have stopped is inactive ---
    internal static bool Hook(Harmony h)
    {
        try
        {
            MethodInfo target = AccessTools.Method(typeof(CharacterSyncer), "OnDataReceived",
                                                   new[] { typeof(CharacterSyncData) });
            if (target == null) return false;
            h.Patch(target, postfix: new HarmonyMethod(typeof(Anchor), nameof(PacketPostfix)));
            // Silence and packet-based grounding apply only once the patch is in place.
            _hooked = true;
            return true;
        }
        catch (System.Exception e)
        {
            Plugin.Error("packet hook", e);
            return false;
        }
    }

    internal static void PacketPostfix(CharacterSyncer __instance, CharacterSyncData data)
    {
        try
        {
            // Packet times are recorded only on the master client.
            if (!PhotonNetwork.IsMasterClient) return;
            PhotonView pv = __instance.photonView;
            if (pv == null) return;
            float now = Time.time;
            _lastPacket[pv.ViewID] = now;
            if (data.isGrounded) _lastGroundPacket[pv.ViewID] = now;
        }
        catch { }
    }

    private static float SilentFor(Character a, float now)
    {
        // The local character, or any character while the packet hook is off, is never considered
        // silent.
        if (!_hooked || a == null || a.IsLocal || a.photonView == null) return 0f;
        float last;
        // A character with no packet since Reset is timed from the reset. It counts as silent 3 s
        // afterwards.
        if (!_lastPacket.TryGetValue(a.photonView.ViewID, out last)) last = _notesSince;
        return now - last;
    }

    internal static string SilentPlayers(Character joiner, float now)
    {
        string o = "";
        List<Character> all = Character.AllCharacters;
        for (int i = 0; i < all.Count; i++)
        {
            Character a = all[i];
            try
            {
                if (a == null || a == joiner || a.isBot || a.data == null || a.data.dead || !a.IsPlayerControlled) continue;
                float s = SilentFor(a, now);
                // Silent players are listed as 'name' plus whole seconds, separated by commas.
                if (s > SILENT) o += (o.Length > 0 ? ", '" : "'") + Plugin.Name(a) + "' " + s.ToString("0") + "s";
            }
            catch { }
        }
        return o;
    }

    // --- a scout must have been standing a beat, and be standing on something that still exists ---
    internal static void TrackGround(float now)
    {
        List<Character> all = Character.AllCharacters;
        for (int i = 0; i < all.Count; i++)
        {
            Character a = all[i];
            if (a == null || a.photonView == null || a.data == null) continue;
            int id = a.photonView.ViewID;
            // remember when this character started standing; any break resets it
            if (!a.data.dead && OnSolidGround(a, now))
            {
                // Keep the first timestamp, so the hold time measures the whole unbroken stretch.
                if (!_groundedSince.ContainsKey(id)) _groundedSince[id] = now;
            }
            else _groundedSince.Remove(id);
        }
    }

    internal static Character Rearmost(Character joiner, HashSet<Character> skip, out string how)
    {
        // This overload has no standing requirement.
        return Rearmost(joiner, skip, false, 0f, out how);
    }

    internal static Character Rearmost(Character joiner, HashSet<Character> skip, bool mustStand, float now, out string how)
    {
        OrbFogHandler fog = null;
        try { fog = Singleton<OrbFogHandler>.Instance; } catch { }
        LavaRising riser = CurrentRiser();

        Vector3 campfire;
        bool haveCampfire = CampfireAhead(out campfire);
        Character best = null;
        // Scores can be negative, so the first candidate is taken through the null check rather
        // than by comparison.
        float bestD = float.MinValue;
        List<Character> all = Character.AllCharacters;
        // Names skipped for lava are collected fresh on every search and reported through
        // LavaNote.
        LavaSkipped = "";
        for (int i = 0; i < all.Count; i++)
        {
            Character a = all[i];
            if (a == joiner) continue;
            if (skip != null && skip.Contains(a)) continue;          // never the same body twice
            if (!IsCandidate(a, fog, riser)) continue;
            if (AtLava(a.Center)) { LavaSkipped += (LavaSkipped.Length > 0 ? ", '" : "'") + Plugin.Name(a) + "'"; continue; }  // never on lava
            if (mustStand && !Stable(a, now)) continue;              // a body that just fell is down, not rearmost
            // furthest from the campfire, or the lowest when there is no campfire ahead
            float d = haveCampfire ? Vector3.Distance(campfire, a.Center) : -a.Center.y;
            if (best == null || d > bestD) { best = a; bestD = d; }
        }
        how = haveCampfire
            ? ("the scout furthest from the campfire, " + (bestD * CharacterStats.unitsToMeters).ToString("0") + " m")
            : "the lowest scout, no campfire ahead";
        return best;
    }

    // How far rear stands behind ahead along the ascent line, in meters: negative once ahead
    // has passed the campfire to rear's side. Gauges the lift the joiner needs to cross the gap.
    internal static float AheadMeters(Character ahead, Character rear)
    {
        try
        {
            if (ahead == null || rear == null) return 0f;
            Vector3 campfire;
            // The gap is positive when rear is further from the campfire than ahead, or lower when
            // there is no campfire.
            float gap = CampfireAhead(out campfire)
                        ? Vector3.Distance(campfire, rear.Center) - Vector3.Distance(campfire, ahead.Center)
                        : ahead.Center.y - rear.Center.y;
            return gap * CharacterStats.unitsToMeters;
        }
        catch { return 0f; }
    }
    // the campfire that ends the current segment
    private static bool CampfireAhead(out Vector3 pos)
    {
        pos = Vector3.zero;
        try
        {
            MapHandler map = Singleton<MapHandler>.Instance;
            if (map == null) return false;
            Segment seg = map.GetCurrentSegment();
            // The Kiln has no campfire ahead, so callers fall back to height.
            if (seg == Segment.TheKiln) return false;
            GameObject root = MapHandler.GetCampfireRoot((int)seg);
            Campfire fire = root != null ? root.GetComponentInChildren<Campfire>(true) : null;
            if (fire == null) return false;
            pos = fire.transform.position;
            return true;
        }
        catch { return false; }
    }

    // standing on a character is not standing on the map
    internal static bool Stable(Character a, float now)
    {
        if (a == null || a.photonView == null) return false;
        float since;
        if (!_groundedSince.TryGetValue(a.photonView.ViewID, out since)) return false;
        // The character must have stood for at least GROUND_HOLD (1 s). The ray ignores
        // characters, so standing on another character finds no map below.
        if (now - since < GROUND_HOLD) return false;
        return Physics.Raycast(a.Center + Vector3.up * REVIVE_HEIGHT, Vector3.down, GROUND_RAY,
                               HelperFunctions.AllPhysicalExceptCharacter);
    }

    private static bool IsCandidate(Character a, OrbFogHandler fog, LavaRising riser)
    {
        try
        {
            if (a == null || a.isBot || a.data == null || !a.IsPlayerControlled || a.photonView == null) return false;  // statues stay
            if (a.data.dead || a.data.passedOut || a.data.fullyPassedOut || a.Ghost != null) return false;
            // A center above VOID_Y (4000) is treated as a body in transit.
            if (a.warping || a.data.isCarried || a.Center.y > VOID_Y) return false;                                      // warp/carry/respawn in flight
            if (SilentFor(a, Time.time) > SILENT) return false;                                                          // packets stopped: inactive
            if (InFog(a, fog)) return false;
            // Both the head and a point 2 above it must be out of the gloom.
            if (InRisingGloom(riser, a.Head) || InRisingGloom(riser, a.Head + Vector3.up * 2f)) return false;
            float rise = GloomRiseIn(riser, LEAD);
            // Head minus the rise is the point the gloom will have reached in LEAD (15 s). It
            // stands for the rise arriving before the joiner does.
            if (rise > 0f && InRisingGloom(riser, a.Head - Vector3.up * rise)) return false;                             // reached before the joiner lands
            if (BelowRisingLava(riser, a)) return false;
            return true;
        }
        catch { return false; }
    }

    private static bool OnSolidGround(Character c, float now)
    {
        CharacterData d = c.data;
        if (d.isClimbing || d.isRopeClimbing || d.isVineClimbing || d.isCarried) return false;     // grounded bit frozen
        if (!_hooked) return d.isGrounded;                                                           // no packet evidence: local reading
        // The local reading allows 0.35 s of airtime, so small hops do not restart the standing
        // timer.
        if (c.IsLocal) return d.isGrounded || d.sinceGrounded <= GROUND_GRACE;
        float last;                                                                                  // remote: the owner's own reading
        // A remote character counts as grounded only if its owner reported grounded within the
        // last 0.35 s.
        return _lastGroundPacket.TryGetValue(c.photonView.ViewID, out last) && now - last <= GROUND_GRACE;
    }

    // --- the fog sphere: a character outside its current size (less a margin) is in the fog ---
    private static bool InFog(Character a, OrbFogHandler fog)
    {
        if (fog == null || LoadingScreenHandler.loading || !Ascents.fogEnabled) return false;
        MapHandler map = Singleton<MapHandler>.Instance;
        // Fog is checked only in segments before TheAlpsKiln.
        if (map == null || map.GetCurrentSegment() >= Segment.TheAlpsKiln) return false;
        // The sphere is looked up again whenever the fog handler instance changes.
        if (_sphereOwner != fog || _sphere == null) { _sphereOwner = fog; _sphere = fog.GetComponentInChildren<FogSphere>(true); }
        FogSphere s = _sphere;
        // An ENABLE value below 0.5 is treated as fog switched off.
        if (s == null || !s.gameObject.activeInHierarchy || s.ENABLE < 0.5f) return false;
        float margin = FOG_MARGIN;
        // Example: a fog closing at 0.5 per second widens the margin to 0.5 × 15 = 7.5, which
        // exceeds the default 5.
        if (fog.isMoving && fog.speed > 0f) margin = Mathf.Max(margin, fog.speed * LEAD);            // still closing when the joiner arrives
        return Vector3.Distance(s.fogPoint, a.Center) > s.currentSize - margin;
    }

    // the rising lava or gloom that belongs to the current segment, if any
    private static LavaRising CurrentRiser()
    {
        List<LavaRising> all = LavaRising.ALL_LAVA;
        MapHandler map = Singleton<MapHandler>.Instance;
        if (all == null || map == null) return null;
        Segment seg = map.GetCurrentSegment();
        for (int i = 0; i < all.Count; i++) if (all[i] != null && all[i].requiredSegment == seg) return all[i];
        return null;
    }

    // the gloom fields under the riser decide whether a point lies in the gloom
    private static readonly Dictionary<LavaRising, Peak.StatusFieldGloom[]> _gloomFields = new Dictionary<LavaRising, Peak.StatusFieldGloom[]>();
    private static bool InRisingGloom(LavaRising r, Vector3 point)
    {
        if (r == null || r.risingFieldType != LavaRising.RisingFieldType.Gloom || !r.started) return false;
        Peak.StatusFieldGloom[] f;
        // Fields are cached per riser and include inactive children. Activity is checked on each
        // test.
        if (!_gloomFields.TryGetValue(r, out f) || f == null) { f = r.GetComponentsInChildren<Peak.StatusFieldGloom>(true); _gloomFields[r] = f; }
        for (int i = 0; i < f.Length; i++)
            if (f[i] != null && f[i].gameObject.activeInHierarchy && f[i].PointInField(point)) return true;
        return false;
    }

    // how high the gloom will have climbed t seconds from now, whichever speed is in play
    private static float GloomRiseIn(LavaRising r, float seconds)
    {
        if (r == null || !r.started || r.ended || r.lava == null || r.topTransform == null) return 0f;
        float remaining = r.travelTime - r.timeTraveled;
        float span = r.topTransform.position.y - r.lava.transform.position.y;
        // Near the end, a tiny remaining time would make the rate blow up, so this returns no rise
        // instead.
        if (remaining <= 0.05f || span <= 0f) return 0f;
        // The climb is assumed to be linear over the remaining travel time and is capped at the
        // full span. Example: span 100, 50 s remaining, 15 s → 30.
        return Mathf.Min(span, span / remaining * seconds);
    }

    // a character below the rising lava's surface plus the clearance is no anchor
    private static bool BelowRisingLava(LavaRising r, Character c)
    {
        if (r == null || r.risingFieldType != LavaRising.RisingFieldType.Lava || !r.started || r.lava == null) return false;
        return c.Center.y < r.lava.transform.position.y + LAVA_CLEAR;
    }

    // a free, level spot on the ground beside the anchor, with room for a standing body
    internal static bool FindSpot(Character anchor, Character joiner, out Vector3 pos)
    {
        // A spread window lasts 3 s after the last handed-out spot. Once it lapses, the fan-out
        // counter and remembered spots start over, so only joins close together in time avoid each
        // other.
        if (Time.time > _spreadResetAt) { _spreadIndex = 0; _recentSpots.Clear(); }
        pos = Vector3.zero;
        // The count of spots rejected for lava covers only this search.
        SpotsOverLava = 0;
        int mask = HelperFunctions.AllPhysicalExceptCharacter;
        Vector3 c = anchor.Center;

        RaycastHit under;
        if (!Physics.Raycast(c, Vector3.down, out under, GROUND_RAY, mask, QueryTriggerInteraction.Ignore))
            return false;
        float groundY = under.point.y;
        // Example: a center 1.2 above the ground gives torsoH 1.2. The value is held between 0.5
        // and REVIVE_HEIGHT (2.5).
        float torsoH = Mathf.Clamp(c.y - groundY, 0.5f, REVIVE_HEIGHT);
        // The head clearance is at least 0.2 above the torso and at most 3.5, then gets 0.4 extra.
        float headH = Mathf.Clamp(anchor.Head.y - groundY, torsoH + SPOT_CHEST_UP, 3.5f) + SPOT_HEAD_EXTRA;
        Vector3 anchorSpace = c + Vector3.up * SPOT_CHEST_UP;
        // The swept check below runs only when a probe sphere fits at the anchor's chest.
        // Otherwise only the ray guards each direction.
        bool standClear = !Physics.CheckSphere(anchorSpace, SPOT_PROBE_RADIUS, mask, QueryTriggerInteraction.Ignore);
        float sector = Mathf.PI * 2f / SPOT_DIRECTIONS;
        // Each call advances _spotAngleIndex, so every join starts its ring search from a new
        // angle. Rings are tried from inner to outer, each with 12 directions 30° apart.
        float offset = _spotAngleIndex++ * 2.39996323f;                                              // golden angle: successive joins fan out

        for (int ring = 0; ring < SpotRadii.Length; ring++)
        {
            float dist = SpotRadii[ring];
            for (int s = 0; s < SPOT_DIRECTIONS; s++)
            {
                float theta = offset + s * sector;
                Vector3 dir = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta));
                float edgeDist = dist + SPOT_EDGE;
                if (Physics.Raycast(anchorSpace, dir, edgeDist, mask, QueryTriggerInteraction.Ignore))
                    continue;                                                                        // the anchor has a wall against it this way
                if (standClear && Physics.SphereCast(anchorSpace, SPOT_PROBE_RADIUS, dir, out _, edgeDist, mask, QueryTriggerInteraction.Ignore))
                    continue;                                                                        // the route out through the anchor's body is blocked: the edge probe alone would miss it

                RaycastHit center, outer;
                if (!GroundAt(anchorSpace + dir * dist, groundY, torsoH, dist, out center)) continue;
                // A second ground hit 0.7 further out keeps the spot from sitting right at a drop.
                if (!GroundAt(anchorSpace + dir * edgeDist, groundY, torsoH, edgeDist, out outer)) continue;
                Vector3 spot = center.point;
                // The ray starts 0.1 up so it does not hit the floor the spot lies on.
                if (Physics.Raycast(spot + Vector3.up * 0.1f, Vector3.up, headH, mask, QueryTriggerInteraction.Ignore))
                    continue;                                                                        // roof over the head
                Vector3 bodyBottom = spot + Vector3.up * (SPOT_BODY_FLOOR + SPOT_BODY_RADIUS);
                // The capsule's lowest point is 0.35 above the ground, so low bumps underfoot do
                // not block a spot. Its top stays near headH.
                Vector3 bodyTop = spot + Vector3.up * Mathf.Max(headH - SPOT_BODY_RADIUS, 0.8f);
                if (Physics.CheckCapsule(bodyBottom, bodyTop, SPOT_BODY_RADIUS, mask, QueryTriggerInteraction.Ignore))
                    continue;                                                                        // someone's back, someone's stone, or still the anchor

                // The joiner's center goes torsoH + 0.25 above the found ground, roughly matching
                // the anchor's torso height.
                Vector3 target = spot + Vector3.up * (torsoH + SPOT_LIFT);
                if (AtLava(target)) { SpotsOverLava++; continue; }
                // Any living character within 0.9 blocks the spot, bots and the anchor included,
                // as does a spot handed out recently.
                if (Occupied(target, joiner)) continue;
                pos = target;
                Remember(pos);
                return true;
            }
        }
        return false;
    }

    private static void Remember(Vector3 p)
    {
        // Every handed-out spot extends the spread window by SILENT (3 s).
        _spreadResetAt = Time.time + SILENT;
        _recentSpots.Add(p);
    }

    private static bool GroundAt(Vector3 top, float groundY, float torsoH, float dist, out RaycastHit hit)
    {
        // The allowed height change grows with distance. At 1.1 it is 0.6 + 0.44 = 1.04, and at
        // the 2.9 edge of the outer ring it is 0.6 + 1.16 = 1.76.
        float maxStep = SPOT_MAX_STEP + dist * SPOT_SLOPE_PER_UNIT;
        // The probe starts at chest height (ground + torsoH + 0.2). This length reaches the
        // anchor's ground level, then maxStep below it, plus the probe radius as margin.
        float rayDist = torsoH + SPOT_CHEST_UP + maxStep + SPOT_PROBE_RADIUS;
        if (!Physics.Raycast(top, Vector3.down, out hit, rayDist, HelperFunctions.AllPhysicalExceptCharacter, QueryTriggerInteraction.Ignore))
            return false;
        if (Mathf.Abs(hit.point.y - groundY) > maxStep) return false;                                // a cliff either way: no safe horizontal ground
        return hit.normal.y >= SPOT_MIN_NORMAL_Y;
    }

    // a spot is taken if a living character stands there or a recent spot was handed out there
    private static bool Occupied(Vector3 target, Character joiner)
    {
        List<Character> all = Character.AllCharacters;
        for (int i = 0; i < all.Count; i++)
        {
            Character a = all[i];
            try
            {
                if (a == null || a == joiner || a.data == null || a.data.dead) continue;
                if (Vector3.Distance(a.Center, target) < SPOT_PERSON_GAP) return true;
            }
            catch { }
        }
        for (int i = 0; i < _recentSpots.Count; i++)
            if (Vector3.Distance(_recentSpots[i], target) < SPOT_PERSON_GAP) return true;
        return false;
    }

    // --- fallback when no free spot is found: raise the joiner above the anchor, under any ceiling ---
    internal static Vector3 ForcedSpot(Character anchor)
    {
        int mask = HelperFunctions.AllPhysicalExceptCharacter;
        Vector3 c = anchor.Center;
        // torsoH here is the head's height above the center, at least 0.3, plus 0.4.
        float torsoH = Mathf.Max(anchor.Head.y - c.y, SPOT_PROBE_RADIUS) + SPOT_HEAD_EXTRA;
        float raise = REVIVE_HEIGHT;
        RaycastHit roof;
        if (Physics.Raycast(anchor.Head, Vector3.up, out roof, REVIVE_HEIGHT + torsoH, mask, QueryTriggerInteraction.Ignore))
            raise = Mathf.Clamp(roof.point.y - torsoH - c.y, 0f, REVIVE_HEIGHT);                     // no room: tuck under the ceiling
        Vector3 p = c + Vector3.up * raise;
        int n = _spreadIndex++;
        // The first forced spot goes straight up. Later ones step 1.2 sideways along the golden
        // angle, and only when a sideways ray of 1.5 is clear.
        if (n > 0)                                                                                   // successive forced spots fan out, not stack
        {
            float theta = n * 2.39996323f;
            Vector3 side = new Vector3(Mathf.Cos(theta), 0f, Mathf.Sin(theta)) * 1.2f;
            if (!Physics.Raycast(p, side.normalized, side.magnitude + SPOT_PROBE_RADIUS, mask, QueryTriggerInteraction.Ignore))
            {
                RaycastHit sideGround;
                Vector3 sideFoot = p + side;
                float sideDrop = raise + GROUND_RAY;
                // Lava is tested 1 above the ground under the side point. With no ground within
                // the drop, the bottom of the drop is tested.
                bool sideOver = Physics.Raycast(sideFoot, Vector3.down, out sideGround, sideDrop, mask, QueryTriggerInteraction.Ignore)
                                ? AtLava(sideGround.point + Vector3.up)
                                : AtLava(sideFoot + Vector3.down * sideDrop);
                if (!sideOver) p += side;                                                            // over lava is no better than stacked
            }
        }
        // Forced spots are remembered too, so FindSpot keeps new joins away from them.
        Remember(p);
        return p;
    }
}
