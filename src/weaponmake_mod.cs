/*
 * Intercepts the last step of crafting so that a masterwork or legendary product can be swapped
 * for its "_Unique" counterpart. A Harmony transpiler on GenRecipe.PostProcessProduct removes the
 * vanilla craft notification and sends the method's final return through
 * UniqueConversion.ConvertProduct, passing the first and third arguments. ConvertProduct either
 * returns the product untouched or builds a replacement.
 * It copies stack count, hit points, quality and art data onto the replacement, destroys the
 * original and sends the notification itself, so the notice names the item that is returned. The
 * mod class applies every Harmony patch in the assembly when the game constructs it.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Verse;


namespace ClassLibrary1
{

    public static class UniqueConversion
    {
        /// <summary>
        /// Private CompArt field handles looked up once; the ?. calls below skip the write when a
        /// lookup returned null instead of throwing.
        /// </summary>
        private static readonly FieldInfo AuthorField = typeof(CompArt).GetField("authorNameInt", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo taleRefField = typeof(CompArt).GetField("taleRef", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo cachedImageDescription = typeof(ITab_Art).GetField("cachedImageDescription", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Returns either the same product or a replacement for it; callers must use the returned
        /// Thing, because on conversion the original is destroyed first. Quality is checked before
        /// any name test, so anything below Masterwork leaves early.
        /// </summary>
        public static Thing ConvertProduct(Thing product, Pawn worker)
        {
            // 处理打包的雕塑
            if (product is MinifiedThing)
            {
                // For a minified product the quality lives on the wrapped inner thing, so the
                // check looks there rather than at the wrapper.
                CompQuality innerQuality = product.GetInnerIfMinified().TryGetComp<CompQuality>();
                if (innerQuality == null) return product;
                if (innerQuality.Quality < QualityCategory.Masterwork) return product;
                Thing inner = product.GetInnerIfMinified();
                // Substring match: any def whose name contains Sculpture is converted, and
                // ThingDef.Named must find defName + "_Unique", e.g. SculptureSmall looks up
                // SculptureSmall_Unique. A minified thing that fails this test falls through to
                // the weapon checks below.
                if (inner.def.defName.Contains("Sculpture"))
                {      
                    ThingDef thingDef = ThingDef.Named(inner.def.defName + "_Unique");
                    QualityCategory quality = innerQuality.Quality;
                    // Uses the inner thing's stuff so the sculpture keeps its material; stack
                    // count and hit points are taken from the minified wrapper.
                    Thing uniqueThing = ThingMaker.MakeThing(thingDef, inner.Stuff);
                    uniqueThing.stackCount = product.stackCount;
                    uniqueThing.HitPoints = product.HitPoints;
                    uniqueThing.TryGetComp<CompQuality>().SetQuality(quality, ArtGenerationContext.Colony);
                    // Only the author name is carried over for sculptures; title and tale are not
                    // copied here.
                    AuthorField?.SetValue(uniqueThing.TryGetComp<CompArt>(), inner.TryGetComp<CompArt>().AuthorName);
                    // The replacement is minified again so the caller receives the same kind of
                    // packed item it produced.
                    MinifiedThing minified = uniqueThing.MakeMinified();
                    product.Destroy();
                    QualityUtility.SendCraftNotification(uniqueThing, worker);
                    return minified;
                }
            }
          
            // 处理武器
            string[] convertibleDefNames = new[]
    {
        "Gun_AssaultRifle",
        "Gun_PulseCannon",
        "Gun_BoltActionRifle",
        "Gun_ChainShotgun",
        "Gun_ChargeLance",
        "Gun_ChargeRifle",
        "Gun_Greatbow",
        "Gun_HeavySMG",
        "Gun_Hellcat",
        "Gun_LMG",
        "Gun_Minigun",
        "Gun_Revolver",
        "Gun_SniperRifle"
    };

            // Weapons are matched by exact defName against the list above; no stuff is passed to
            // MakeThing, so the unique defs are built without a material.
            CompQuality productQuality = product.TryGetComp<CompQuality>();
            if (productQuality == null) return product;
            if (productQuality.Quality < QualityCategory.Masterwork) return product;
            foreach (string defName in convertibleDefNames)
            {
                if (product.def.defName == defName)
                {
                    // 目标特化物品的 Def 名称
                    string specializedDefName = defName + "_Unique";
                    ThingDef thingDef = ThingDef.Named(specializedDefName);
                    QualityCategory quality = productQuality.Quality;
                    // 创建新物品
                    Thing specializedThing = ThingMaker.MakeThing(thingDef);
                    CompQuality compQuality = specializedThing.TryGetComp<CompQuality>();
                    compQuality.SetQuality(quality, ArtGenerationContext.Colony);
                    specializedThing.stackCount = product.stackCount;
                    specializedThing.HitPoints = product.HitPoints;
                    // Title, author and tale reference are copied onto the new CompArt before
                    // InitializeArt is called with the original product.
                    specializedThing.TryGetComp<CompArt>().Title = product.TryGetComp<CompArt>().Title;
                    AuthorField?.SetValue(specializedThing.TryGetComp<CompArt>(), product.TryGetComp<CompArt>().AuthorName);
                    taleRefField?.SetValue(specializedThing.TryGetComp<CompArt>(), product.TryGetComp<CompArt>().TaleRef);
                    specializedThing.TryGetComp<CompArt>().InitializeArt(product);

                    // 销毁原始物品
                    product.Destroy();

                    // Sent after the original is destroyed and names the replacement, taking the
                    // place of the vanilla call the transpiler removed.
                    QualityUtility.SendCraftNotification(specializedThing, worker);

                    return specializedThing;
                }
            }
            return product;
        }
    }
    [HarmonyPatch(typeof(GenRecipe), "PostProcessProduct")]
    public static class weaponmake_patch
    {
        
        /// <summary>
        /// Edits the IL of PostProcessProduct in two passes over a list copy: first drop the first
        /// SendCraftNotification(Thing, Pawn) call, then rewrite the last ret. A pass whose pattern
        /// is not found leaves the code as it was.
        /// </summary>
        [HarmonyTranspiler]
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo SendCraftNotificationMethod = AccessTools.Method(typeof(QualityUtility), "SendCraftNotification", new Type[] { typeof(Thing), typeof(Pawn) });
            var codes = new List<CodeInstruction>(instructions);
            // 第一步：删除原有的调用
            for (int i = 0; i < codes.Count; i++)
            {
                if (codes[i].Calls(SendCraftNotificationMethod))
                {
                    // 向上找参数加载（本例调用前为：ldarg.0; ldarg.1）
                    // 因此连同调用删除这3条指令
                    if (i >= 2 &&
                        codes[i - 2].opcode == OpCodes.Ldarg_0 && // thing（原生创建的物品）
                        codes[i - 1].opcode == OpCodes.Ldarg_1)   // 制作者
                    {
                        // Pattern matched: the two argument loads and the call are removed
                        // together, so nothing is left on the evaluation stack.
                        codes.RemoveRange(i - 2, 3);
                    }
                    else
                    {
                        // The arguments were loaded some other way, so the call is swapped for two
                        // pops; the stack ends at the same depth as if the call had consumed them.
                        codes.RemoveAt(i);
                        codes.InsertRange(i, new[]
                        {
                            new CodeInstruction(OpCodes.Pop),
                            new CodeInstruction(OpCodes.Pop)
                        });
                    }
                    // Only the first matching call is handled.
                    break;
                }
            }
            // 第二步：找到最终的 return 指令，并在它之前插入替换逻辑
            for (int i = codes.Count - 1; i >= 0; i--)
            {
                // Scanning backwards finds the last ret, and only that one is rewritten.
                if (codes[i].opcode == OpCodes.Ret)
                {
                    if (i > 0)
                    {
                        // 保存 ret 指令的标签（可能有跳转到 return 的分支）
                        var lastLoad = codes[i - 1];
                        // The rewrite needs the returned value to come from a single ldloc.s or
                        // ldarg.0 right before ret; any other shape logs a warning and keeps the
                        // vanilla return.
                        if (lastLoad.opcode == OpCodes.Ldloc_S || lastLoad.opcode == OpCodes.Ldarg_0)
                        {
                            // Labels from both removed instructions move to the new first
                            // instruction, so branches that jumped to the old load or ret still
                            // reach the return path.
                            List<Label> labels = new List<Label>(lastLoad.labels);
                            labels.AddRange(codes[i].labels);
                            codes.RemoveAt(i);
                            codes.RemoveAt(i - 1);
                            // New tail: load argument 0 and argument 2, call ConvertProduct and return its
                            // result. Whatever the original loaded before ret is no longer what
                            // gets returned.
                            var insertion = new[]
                            {
                        new CodeInstruction(OpCodes.Ldarg_0) { labels = labels },
                        new CodeInstruction(OpCodes.Ldarg_2),
                        new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(UniqueConversion), nameof(UniqueConversion.ConvertProduct))),
                        new CodeInstruction(OpCodes.Ret)
                    };
                            codes.InsertRange(i - 1, insertion);
                        }
                        else
                        {
                            Log.Warning("[WeaponMake] 最终返回前的指令类型不匹配，跳过替换。");
                        }
                    }
                    break;
                }
            }

            return codes.AsEnumerable();
        }
    }
    public class 武器制作mod
    {
        public 武器制作mod()
        {
        }
        [StaticConstructorOnStartup]
        public class weaponmake_class : Mod
        {
            
            public weaponmake_class(ModContentPack content) : base(content)
            {
                // PatchAll applies every [HarmonyPatch] class in this assembly, including the
                // comms console postfix, not only the crafting transpiler.
                var harmony = new Harmony("weaponmake.武器制作mod");
                harmony.PatchAll();
                Log.Message("[武器特化Mod] 补丁已应用，大师/传奇武器将自动转为特化武器");
            }
        }
    }
}
