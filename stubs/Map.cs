// Stand-in for the game's world and maps: cells, rooms found from the walls, what each map lists,
// the game with its ticks, Find, the world with its components, reservations and jobs, and saving
// and loading a game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using HugsLib;
using RimWorld;
using RimWorld.Planet;

namespace Verse
{
    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public bool InHorDistOf(IntVec3 other, float maxDist) => (x - other.x) * (x - other.x) + (z - other.z) * (z - other.z) <= maxDist * maxDist;

        /// <summary>
        /// Cells that differ only in y count as equal here, since only x and z are compared; the
        /// game's IntVec3 compares x, y and z.
        /// </summary>
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object obj) => obj is IntVec3 other && this == other;
        public override int GetHashCode() => x * 1000 + z;
    }

    public class Map
    {
        public readonly IntVec3 Size;
        public bool IsPlayerHome;
        public ListerThings listerThings = new ListerThings();
        public MapPawns mapPawns = new MapPawns();
        public Verse.AI.ReservationManager reservationManager = new Verse.AI.ReservationManager();
        /// <summary>The room of each cell; null until needed again after a wall spawns or goes.</summary>
        internal Room[] roomGrid;

        public Map(int size)
        {
            Size = new IntVec3(size, 1, size);
        }

        public bool InBounds(IntVec3 c) => c.x >= 0 && c.z >= 0 && c.x < Size.x && c.z < Size.z;

        public Room GetRoomAt(IntVec3 c)
        {
            if (roomGrid == null) BuildRooms();
            return InBounds(c) ? roomGrid[c.x * Size.z + c.z] : null;
        }

        /// <summary>
        /// Floods every open cell into the room it belongs to; walls belong to none, and a room
        /// that reaches the map edge is outdoors.
        /// </summary>
        private void BuildRooms()
        {
            roomGrid = new Room[Size.x * Size.z];
            var walls = new HashSet<IntVec3>(listerThings.AllThings.Where(t => t.def.passability == Traversability.Impassable).Select(t => t.Position));
            for (int x = 0; x < Size.x; x++)
                for (int z = 0; z < Size.z; z++)
                {
                    var start = new IntVec3(x, 0, z);
                    if (walls.Contains(start) || roomGrid[x * Size.z + z] != null) continue;
                    var room = new Room { map = this };
                    var open = new Stack<IntVec3>();
                    open.Push(start);
                    roomGrid[x * Size.z + z] = room;
                    while (open.Count > 0)
                    {
                        IntVec3 c = open.Pop();
                        room.cells.Add(c);
                        if (c.x == 0 || c.z == 0 || c.x == Size.x - 1 || c.z == Size.z - 1) room.OutdoorsForWork = true;
                        foreach (IntVec3 n in new[] { new IntVec3(c.x + 1, 0, c.z), new IntVec3(c.x - 1, 0, c.z), new IntVec3(c.x, 0, c.z + 1), new IntVec3(c.x, 0, c.z - 1) })
                        {
                            if (!InBounds(n) || walls.Contains(n) || roomGrid[n.x * Size.z + n.z] != null) continue;
                            roomGrid[n.x * Size.z + n.z] = room;
                            open.Push(n);
                        }
                    }
                }
        }
    }

    public class RoomStatDef : Def
    {
    }

    public class Room
    {
        public Map map;
        public List<IntVec3> cells = new List<IntVec3>();
        public bool OutdoorsForWork;

        /// <summary>Space, the room's cell count, is the only room stat the stand-in models.</summary>
        public float GetStat(RoomStatDef stat, bool ignoreCache = false) => cells.Count;

        public IEnumerable<T> ContainedThings<T>() where T : Thing => map.listerThings.AllThings.OfType<T>().Where(t => map.GetRoomAt(t.Position) == this).ToList();
    }

    public static class RegionAndRoomQuery
    {
        public static Room GetRoom(this Thing thing) => thing.Map?.GetRoomAt(thing.Position);
    }

    public class ListerThings
    {
        public readonly List<Thing> AllThings = new List<Thing>();
        private readonly Dictionary<ThingDef, List<Thing>> byDef = new Dictionary<ThingDef, List<Thing>>();

        public List<Thing> ThingsOfDef(ThingDef def)
        {
            if (!byDef.TryGetValue(def, out List<Thing> list)) byDef[def] = list = new List<Thing>();
            return list;
        }

        public List<T> GetThingsOfType<T>() where T : Thing => AllThings.OfType<T>().ToList();

        internal void Add(Thing thing)
        {
            AllThings.Add(thing);
            ThingsOfDef(thing.def).Add(thing);
        }

        internal void Remove(Thing thing)
        {
            AllThings.Remove(thing);
            ThingsOfDef(thing.def).Remove(thing);
        }
    }

    public class MapPawns
    {
        public readonly List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public static class GenGrid
    {
        public static bool Walkable(this IntVec3 c, Map map) =>
            map.InBounds(c) && !map.listerThings.AllThings.Any(t => t.Position == c && t.def.passability == Traversability.Impassable);
    }

    public static class CellFinder
    {
        public static IntVec3 RandomEdgeCell(Map map)
        {
            int side = Rand.Range(0, 4), along = Rand.Range(0, map.Size.x);
            return side < 2 ? new IntVec3(along, 0, side * (map.Size.z - 1)) : new IntVec3((side - 2) * (map.Size.x - 1), 0, along);
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map, bool respawningAfterLoad = false)
        {
            newThing.Position = loc;
            newThing.SpawnSetup(map, respawningAfterLoad);
            return newThing;
        }
    }

    /// <summary>A running game: one world and one player home map of the given size.</summary>
    public class Game
    {
        public readonly World World = new World();
        public readonly List<Map> Maps = new List<Map>();
        public readonly TickManager tickManager = new TickManager();
        public readonly WindowStack windowStack = new WindowStack();
        public readonly LetterStack letterStack = new LetterStack();
        public readonly Storyteller storyteller = new Storyteller();

        public Game(int mapSize)
        {
            Maps.Add(new Map(mapSize) { IsPlayerHome = true });
            HugsLibController.Instance = new HugsLibController();
        }
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static World World => Current.Game.World;
        public static List<Map> Maps => Current.Game.Maps;
        public static Map CurrentMap => Current.Game.Maps[0];
        public static TickManager TickManager => Current.Game.tickManager;
        public static WindowStack WindowStack => Current.Game.windowStack;
        public static LetterStack LetterStack => Current.Game.letterStack;
        public static Storyteller Storyteller => Current.Game.storyteller;
    }

    public class TickManager
    {
        public int TicksGame { get; internal set; }

        /// <summary>Ticks every spawned thing on every map, then the incident queue and HugsLib.</summary>
        public void DoSingleTick()
        {
            TicksGame++;
            // Every spawned thing is ticked on every tick here, whatever its def's ticker type.
            // The game ticks only Normal tickers every tick, runs rare and long tickers at longer
            // intervals, and never ticks things whose type is Never.
            foreach (Map map in Find.Maps)
                foreach (Thing thing in map.listerThings.AllThings.ToList())
                    if (thing.Spawned) thing.Tick();
            Find.Storyteller.incidentQueue.IncidentQueueTick();
            HugsLibController.Instance.Tick(TicksGame);
        }
    }

    public static class GameDataSaveLoader
    {
        /// <summary>
        /// Saves the tick, the world's components, the incident queue and every thing on the maps
        /// but pawns, which the stand-in does not save.
        /// </summary>
        public static void SaveGame(string path)
        {
            Scribe.mode = LoadSaveMode.Saving;
            var root = new XElement("savegame", new XAttribute("ticks", Find.TickManager.TicksGame), Save(Find.World, new XElement("world")),
                Save(Find.Storyteller.incidentQueue, new XElement("incidentQueue")));
            foreach (Map map in Find.Maps)
                root.Add(new XElement("map", new XAttribute("size", map.Size.x),
                    map.listerThings.AllThings.Where(t => !(t is Pawn)).Select(t => Save(t, new XElement("thing", new XAttribute("def", t.def.defName))))));
            Scribe.mode = LoadSaveMode.Inactive;
            root.Save(path);
        }

        private static XElement Save(IExposable obj, XElement node)
        {
            Scribe.Expose(obj, node);
            return node;
        }

        /// <summary>
        /// Starts a new game from the file: every object reads its values, then all of them run
        /// the post-load pass, and then the things spawn again.
        /// </summary>
        public static void LoadGame(string path)
        {
            XElement root = XElement.Load(path);
            var maps = root.Elements("map").ToList();
            Current.Game = new Game((int)maps[0].Attribute("size"));
            Find.TickManager.TicksGame = (int)root.Attribute("ticks");
            var loaded = new List<(IExposable obj, XElement node)> { (Find.World, root.Element("world")), (Find.Storyteller.incidentQueue, root.Element("incidentQueue")) };
            var things = new List<Thing>();
            // Only the first map's things are read back here, into a game with that one map; the
            // game loads every saved map.
            foreach (XElement node in maps[0].Elements("thing"))
            {
                ThingDef def = ThingDef.Named((string)node.Attribute("def"));
                var thing = (Thing)Activator.CreateInstance(def.thingClass);
                thing.def = def;
                things.Add(thing);
                loaded.Add((thing, node));
            }
            foreach (LoadSaveMode mode in new[] { LoadSaveMode.LoadingVars, LoadSaveMode.PostLoadInit })
            {
                Scribe.mode = mode;
                loaded.ForEach(l => Scribe.Expose(l.obj, l.node));
            }
            Scribe.mode = LoadSaveMode.Inactive;
            things.ForEach(t => GenSpawn.Spawn(t, t.Position, Find.CurrentMap, true));
        }
    }
}

namespace Verse.AI
{
    public class Job
    {
        public Thing targetA;
        public ICommunicable commTarget;
    }

    public class ReservationManager
    {
        private readonly Dictionary<Thing, Pawn> reservations = new Dictionary<Thing, Pawn>();

        public bool Reserve(Pawn claimant, Thing target)
        {
            if (IsReserved(target)) return false;
            reservations[target] = claimant;
            return true;
        }

        public void Release(Thing target, Pawn claimant)
        {
            if (FirstRespectedReserver(target, claimant) == claimant) reservations.Remove(target);
        }

        public bool IsReserved(Thing target) => reservations.ContainsKey(target);

        public Pawn FirstRespectedReserver(Thing target, Pawn claimant) => reservations.TryGetValue(target, out Pawn reserver) ? reserver : null;
    }
}

namespace RimWorld
{
    using Verse;

    public static class GenDate
    {
        public static int DaysPassed => Find.TickManager.TicksGame / 60000;
    }
}

namespace RimWorld.Planet
{
    using Verse;

    public class World : IExposable
    {
        public readonly List<Faction> factions = new List<Faction> { new Faction { name = "Colony", isPlayer = true }, new Faction { name = "Outlanders" } };
        /// <summary>One of each WorldComponent class in the loaded assemblies, as the game makes them.</summary>
        public readonly List<WorldComponent> components;

        public World()
        {
            components = GenTypes.AllSubclassesNonAbstract(typeof(WorldComponent)).Select(t => (WorldComponent)Activator.CreateInstance(t, this)).ToList();
        }

        public T GetComponent<T>() where T : WorldComponent => components.OfType<T>().FirstOrDefault();

        public void ExposeData()
        {
            foreach (WorldComponent component in components)
            {
                string name = component.GetType().FullName;
                XElement node = Scribe.curNode.Element(name) ?? new XElement(name);
                if (Scribe.mode == LoadSaveMode.Saving) Scribe.curNode.Add(node);
                Scribe.Expose(component, node);
            }
        }
    }

    public abstract class WorldComponent : IExposable
    {
        public World world;

        public WorldComponent(World world)
        {
            this.world = world;
        }

        public virtual void ExposeData() { }
    }
}
