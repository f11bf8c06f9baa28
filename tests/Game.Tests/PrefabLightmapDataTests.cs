/*
 * Turns a JSON asset description into a bundle file in a fresh temp folder, loads it, instantiates
 * the "map" prefab and calls PrefabLightmapData.Load twice. The first call is checked against
 * LightmapSettings and the two child renderers. The lightmaps are cleared before the second call,
 * so any effect it had would show.
 */
using System.IO;
using PrefabLightmap;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A scene prefab carries its baked lightmaps: loading them hands the textures to the lightmap settings
    // and gives each renderer under it, in order, its lightmap index and offset; a second load does nothing.
    [Collection("Engine")]
    public class PrefabLightmapDataTests
    {
        /// <summary>
        /// Each renderer entry points at a child by name and indexes into the colour array in its
        /// own order: ground takes index 1 (lm1) and wall takes index 0 (lm0).
        /// </summary>
        const string Bundle = @"{ ""assets"": [
            { ""name"": ""map"", ""type"": ""GameObject"",
              ""components"": [ { ""type"": ""PrefabLightmapData"",
                ""m_lightmapColorArray"": [ { ""asset"": ""lm0"" }, { ""asset"": ""lm1"" } ],
                ""m_rendererInfoArray"": [
                  { ""renderer"": { ""ref"": ""ground"" }, ""lightmapIndex"": 1, ""lightmapOffsetScale"": [0.5, 0.5, 0, 0] },
                  { ""renderer"": { ""ref"": ""wall"" }, ""lightmapIndex"": 0, ""lightmapOffsetScale"": [0.25, 0.25, 0.5, 0] } ] } ],
              ""children"": [
                { ""name"": ""ground"", ""components"": [ { ""type"": ""MeshRenderer"" } ] },
                { ""name"": ""wall"", ""components"": [ { ""type"": ""MeshRenderer"" } ] } ] },
            { ""name"": ""lm0"", ""type"": ""Texture2D"" },
            { ""name"": ""lm1"", ""type"": ""Texture2D"" } ] }";

        [Fact]
        public void Load_gives_the_lightmaps_and_the_renderer_offsets_once()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "map.assetbundle");
            File.WriteAllText(file, Bundle);
            AssetBundle bundle = AssetBundle.LoadFromFile(file);
            GameObject map = Object.Instantiate(bundle.LoadAsset<GameObject>("map"));
            PrefabLightmapData data = map.GetComponent<PrefabLightmapData>();

            // The test expects Load to return an empty string on both calls.
            Assert.Equal("", data.Load());
            Assert.Equal(2, LightmapSettings.lightmaps.Length);
            // Slot 1 holds the bundle's lm1 texture itself, so the slots follow the order of
            // m_lightmapColorArray.
            Assert.Same(bundle.LoadAsset<Texture2D>("lm1"), LightmapSettings.lightmaps[1].lightmapColor);
            Renderer wall = map.transform.Find("wall").GetComponent<Renderer>();
            Assert.Equal(0, wall.lightmapIndex);
            // The four numbers of wall's lightmapOffsetScale come back as the renderer's scale and
            // offset in the same order.
            Assert.Equal(new Vector4(0.25f, 0.25f, 0.5f, 0f), wall.lightmapScaleOffset);
            Assert.Equal(1, map.transform.Find("ground").GetComponent<Renderer>().lightmapIndex);

            // With the lightmaps emptied, a second Load that applied them again would make the
            // array non-empty.
            LightmapSettings.lightmaps = new LightmapData[0];
            Assert.Equal("", data.Load());
            Assert.Empty(LightmapSettings.lightmaps);
            Object.DestroyImmediate(map);
            // Unload(true) also drops the textures loaded from the bundle, so the next test that
            // loads it starts fresh.
            bundle.Unload(true);
        }
    }
}
