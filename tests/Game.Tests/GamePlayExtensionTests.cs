using DALRITRO.UnityExtention;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Render roles stand on the ground: GamePlayExtension reads its height and normal with a ray cast down on a layer.
    // Its objects stand in the shared scene, which the tests that start the game empty: same collection.
    [Collection("Engine")]
    public class GamePlayExtensionTests
    {
        [Fact]
        public void Height_normal_and_position_come_from_the_named_layer_under_the_point()
        {
            // A unit cube scaled to a height of 2 and centred at y = 1 spans y 0..2, so its top is
            // at 2.
            GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
            GameObject roof = GameObject.CreatePrimitive(PrimitiveType.Cube);
            try
            {
                ground.layer = LayerMask.NameToLayer("ground");
                ground.transform.position = new Vector3(0f, 1f, 0f);
                ground.transform.localScale = new Vector3(10f, 2f, 10f);
                // The roof stays on the default layer above the point. The ray sees only the named
                // layer, so it does not hit the roof.
                roof.transform.position = new Vector3(0f, 5f, 0f);

                Assert.Equal(2f, GamePlayExtension.GetHeight("ground", 1f, 1f), 3);
                Assert.Equal(Vector3.up, GamePlayExtension.GetNormal("ground", 1f, 1f));
                // The result is (x, height, z) for the given x and z.
                Assert.Equal(new Vector3(1f, 2f, -3f), GamePlayExtension.GetTerrainPosition("ground", 1f, -3f));
                // x = 20 is past the ground's half-width of 5. With no hit, the height is 0 and
                // the normal is up.
                Assert.Equal(0f, GamePlayExtension.GetHeight("ground", 20f, 0f));
                Assert.Equal(Vector3.up, GamePlayExtension.GetNormal("ground", 20f, 0f));
            }
            finally
            {
                // The scene is shared with the collection, so the cubes go even when an assert
                // fails.
                Object.DestroyImmediate(ground);
                Object.DestroyImmediate(roof);
            }
        }
    }
}
