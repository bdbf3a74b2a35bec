/*
 * Holds everything loaded for one game area and hands it to a RoseObjectManager: bounds,
 * background, camera and light settings, terrain, tilemaps, objects, NPCs, tokens, spawn zones,
 * focus areas and an optional final boss. Load builds an instance by reading these parts from a
 * BMaxStream in a fixed order. PopulateEngine then pushes each collection into the object manager.
 * Later, Reset restores the same entities and Clear returns them. The count properties and the
 * indexed getters read the same private lists that Load and the Add methods fill.
 */
using System.Collections.Generic;
using Calranix;
using Calranix.BMaxStream;
using Calranix.LanviVio;
using AllaLin;
using RenraLor;
using Microsoft.Xna.Framework;

namespace Rasternauts.Engine;

/// <summary>
/// Represents a logical block of terrain for one game area.
/// </summary>
internal class RoseArea
{
    internal readonly string Name;
    private Bound _Bound;
    private readonly List<RoseTerrain> _Terrains = [];
    private readonly List<RoseTilemap> _Tilemaps = [];
    private readonly List<RoseObject> _Objects = [];
    private readonly List<RoseCharacter> _NPCs = [];
    private readonly List<RoseToken> _Tokens = [];
    private readonly List<FocusArea> _FocusAreas = [];
    internal RoseBackground Background;
    internal string BackgroundName;
    internal Vector2 BackgroundOffset;
    internal CameraBoundary CameraBoundary;
    internal Color AmbientLight;
    /// <summary>
    /// Created up front so Load can fill it and Reset can call it without a null check.
    /// </summary>
    internal RoseSpawnZoneHandler SpawnZoneHandler = new();
    /// <summary>
    /// Set only by Load, and only when the area name is "Final Boss"; in any other area it stays
    /// null, hence the null-conditional in Reset.
    /// </summary>
    private RoseFinalBoss _FinalBoss;

    #region Properties

    internal Bound Bound => _Bound;

    internal int Terrains => _Terrains.Count;

    internal int Tilemaps => _Tilemaps.Count;

    internal int Objects => _Objects.Count;

    internal int NPCs => _NPCs.Count;

    internal int Tokens => _Tokens.Count;

    #endregion

    internal RoseArea(string name)
    {
        Name = name;
    }

    internal void PopulateEngine(RoseObjectManager objManager)
    {
        // The background is skipped when null; otherwise it is placed using the stored offset and
        // the bottom edge of the area bound.
        if (Background != null)
            Background.PopulateEngine(objManager, BackgroundOffset, _Bound.Bottom);

        // The splash rule is static on RoseLiquid, so populating this area decides splashing for
        // every liquid from this background name.
        RoseLiquid.SetWaterSplashRules(BackgroundName);

        for (var i = 0; i < Terrains; i++)
            objManager.AddTerrain(_Terrains[i]);

        for (var i = 0; i < Tilemaps; i++)
            objManager.AddTilemap(_Tilemaps[i]);

        for (var i = 0; i < Objects; i++)
            objManager.AddObject(_Objects[i]);

        for (var i = 0; i < NPCs; i++)
            objManager.AddNPC(_NPCs[i]);

        for (var i = 0; i < Tokens; i++)
            objManager.AddToken(_Tokens[i]);

        objManager.SpawnZoneHandler = SpawnZoneHandler;
        for (var i = 0; i < _FocusAreas.Count; i++)
            objManager.World.Visual.AddFocusArea(_FocusAreas[i]);

        objManager.AddFinalBoss(_FinalBoss);
    }

    #region Load Functions

    internal void AddTerrain(RoseTerrain terrain)
    {
        _Terrains.Add(terrain);
    }

    internal void AddTilemap(RoseTilemap tilemap)
    {
        _Tilemaps.Add(tilemap);
    }

    internal void AddObject(RoseObject obj)
    {
        _Objects.Add(obj);
    }

    internal void AddNPC(RoseCharacter npc)
    {
        _NPCs.Add(npc);
    }

    internal void AddToken(RoseToken token)
    {
        _Tokens.Add(token);
    }

    #endregion

    #region Get Functions

    /// <summary>
    /// Any index outside 0 to Objects - 1 gives null instead of throwing; GetNPC below follows the
    /// same rule.
    /// </summary>
    internal RoseObject GetObject(int index)
    {
        return index >= 0 && index < Objects ? _Objects[index] : null;
    }

    internal RoseCharacter GetNPC(int index)
    {
        return index >= 0 && index < NPCs ? _NPCs[index] : null;
    }

    #endregion

    /// <summary>
    /// terrainId indexes the terrains in load order and gives null when out of range, while
    /// liquidId is resolved by the chosen terrain.
    /// </summary>
    internal RoseLiquid GetLiquid(int terrainId, int liquidId)
    {
        return terrainId >= 0 && terrainId < _Terrains.Count
            ? _Terrains[terrainId].GetLiquid(liquidId)
            : null;
    }

    /// <summary>
    /// Counts only RoseScientist NPCs that are active and not yet freed; other NPC types are
    /// ignored. For example, three scientists, one freed and one inactive, give 1.
    /// </summary>
    internal int CountTargets()
    {
        var count = 0;

        //NOTE: For loop is faster than foreach loop. So don't change it back!
        for (var i = 0; i < _NPCs.Count; i++)
            if (_NPCs[i] is RoseScientist scientist)
                if (!scientist.Freed && scientist.Active)
                    count++;

        return count;
    }

    internal void UpdateControlTilemaps(RosePad pad)
    {
        foreach (var tilemap in _Tilemaps)
            tilemap.UpdateControls(pad);
    }

    /// <summary>
    /// Null entries among objects, NPCs and tokens are skipped; terrains are called directly, and
    /// the final boss exists only in the boss area.
    /// </summary>
    internal void Reset()
    {
        for (var i = 0; i < Objects; i++)
            _Objects[i]?.Reset();

        for (var i = 0; i < NPCs; i++)
            _NPCs[i]?.Reset();

        for (var i = 0; i < Tokens; i++)
            _Tokens[i]?.Reset();

        for (var i = 0; i < Terrains; i++)
            _Terrains[i].Reset();

        SpawnZoneHandler.Reset();

        _FinalBoss?.Reset();
    }

    /// <summary>
    /// Fields are read in exactly this order with no tags, so the order must match the stream
    /// layout; one misplaced read shifts every later field.
    /// </summary>
    internal static RoseArea Load(BMaxStream stream)
    {
        // Name.
        var name = stream.ReadString();

        var area = new RoseArea(name);

        // Bounds.
        var left = stream.ReadFloat();
        var top = stream.ReadFloat();
        var width = stream.ReadFloat();
        var height = stream.ReadFloat();
        // Bound takes left, top, width and height, not right and bottom.
        area._Bound = new Bound(left, top, width, height);

        // Background image.
        area.BackgroundName = stream.ReadString();
        area.BackgroundOffset = new Vector2(stream.ReadFloat(), stream.ReadFloat());
        area.Background = RoseBackground.GetBackground(area.BackgroundName);

        // Camera boundaries.
        area.CameraBoundary = (CameraBoundary)stream.ReadByte();

        // Ambient light color.
        area.AmbientLight = stream.ReadColor();

        // Terrain.
        var terrainCount = stream.ReadInt();
        // Each list section is a count followed by that many records; presetting Capacity keeps
        // the Add loop from regrowing the list.
        area._Terrains.Capacity = terrainCount;
        for (var i = 0; i < terrainCount; i++)
            area._Terrains.Add(RoseTerrain.Load(stream, area._Bound));

        // Tilemaps.
        var tilemapCount = stream.ReadInt();
        area._Tilemaps.Capacity = tilemapCount;
        for (var i = 0; i < tilemapCount; i++)
            area._Tilemaps.Add(RoseTilemap.Load(stream));

        // Objects.
        var objCount = stream.ReadInt();
        area._Objects.Capacity = objCount;
        for (var i = 0; i < objCount; i++)
            area._Objects.Add(RoseObject.Load(stream));

        // NPCs.
        var npcCount = stream.ReadInt();
        area._NPCs.Capacity = npcCount;
        for (var i = 0; i < npcCount; i++)
            area._NPCs.Add(RoseCharacter.Load(stream));

        // Tokens.
        var tokenCount = stream.ReadInt();
        area._Tokens.Capacity = tokenCount;
        for (var i = 0; i < tokenCount; i++)
            area._Tokens.Add(RoseToken.Load(stream));

        // Spawn zone data sits between the tokens and the focus areas in the stream.
        area.SpawnZoneHandler.Load(stream);

        // Focus Areas.
        var focusAreaCount = stream.ReadInt();
        area._FocusAreas.Capacity = focusAreaCount;
        for (var i = 0; i < focusAreaCount; i++)
        {
            // Each focus area is eight floats: position and size, then active distances for left,
            // up, right and down, packed into a Vector4 in that order.
            var posX = stream.ReadFloat();
            var posY = stream.ReadFloat();
            var focusWidth = stream.ReadFloat();
            var focusHeight = stream.ReadFloat();
            var activeLeft = stream.ReadFloat();
            var activeUp = stream.ReadFloat();
            var activeRight = stream.ReadFloat();
            var activeDown = stream.ReadFloat();
            var focusArea = new FocusArea(new Bound(posX, posY, focusWidth, focusHeight))
            {
                ActiveDistances = new Vector4(activeLeft, activeUp, activeRight, activeDown)
            };
            area._FocusAreas.Add(focusArea);
        }

        // The boss is chosen by exact name match, so any other spelling or case leaves _FinalBoss
        // null.
        if (name == "Final Boss")
            area._FinalBoss = new RoseFinalBoss();

        return area;
    }

    /// <summary>
    /// Swaps the chosen character into the RosePlayer NPCs: a player already showing
    /// playerCharacter is set to 0, and one at 0 takes playerCharacter. With 2, NPCs holding 2 and
    /// 0 end up at 0 and 2; other values stay as they are.
    /// </summary>
    internal void UpdateNauts(int playerCharacter)
    {
        foreach (var npc in _NPCs)
            if (npc is RosePlayer player)
            {
                if (player.Character == playerCharacter)
                    player.SetCharacter(0);
                else if (player.Character == 0)
                    player.SetCharacter(playerCharacter);
            }
    }

    /// <summary>
    /// Calls Return on objects, NPCs and tokens, skipping nulls; terrains, tilemaps and focus areas
    /// are not touched, and the lists keep their entries.
    /// </summary>
    public void Clear()
    {
        foreach (var obj in _Objects)
            obj?.Return();

        foreach (var npc in _NPCs)
            npc?.Return();

        foreach (var token in _Tokens)
            token?.Return();
    }
}
