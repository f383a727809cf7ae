/*
 * Static shortcut to the current world's dialogtime_save component, exposing its LastuseTime day
 * value as lastuse_time.
 */
using Verse;
using RimWorld;
using UnityEngine;

namespace ClassLibrary1
{
    public static class Dialog_time
    {
        public static dialogtime_save data { get { return Find.World.GetComponent<dialogtime_save>();}}
        
        public static int lastuse_time { get{ return data.LastuseTime; } set{ data.LastuseTime=value;} }
    }
}
