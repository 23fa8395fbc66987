// Stand-in for the test-driver SDK's data types: the values that the driver and an instrumented app
// exchange as JSON (objects, components, screenshots) and the parameters of recorded commands.
namespace AltTester.AltTesterSDK.Driver
{
    public enum By { ID, NAME }

    /// <summary>A scene (negative id) or an object of the hierarchy, as listed by GetAllLoadedScenesAndObjects.</summary>
    public class AltObjectLight
    {
        public string name;
        public int id;
        public bool enabled;
        public int transformId;
        public int transformParentId;
    }

    /// <summary>An object with its screen (x, y, z) and world positions.</summary>
    public class AltObject : AltObjectLight
    {
        public float x, y, z;
        public float worldX, worldY, worldZ;
    }

    public struct AltComponent
    {
        public string componentName;
        public string assemblyName;
    }

    public class AltProperty
    {
        public string name;
        public string value;
    }

    public struct AltVector2
    {
        public float x, y;
        public AltVector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct AltColor
    {
        public float r, g, b, a;
        public AltColor(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    /// <summary>An image (PNG bytes), its size and the screen-to-image scale.</summary>
    public class AltTextureInformation
    {
        public byte[] imageData;
        public AltVector2 scaleDifference;
        public AltVector2 textureSize;
    }

    public class SetTextParams
    {
        public string Text;
    }

    public class GetPropertyInfoCommandParams
    {
        public AltComponent AltComponent;
        public string PropertyPath;
        public string Value;
    }
}
