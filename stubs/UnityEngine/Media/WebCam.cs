// Stand-in for the Unity engine (UnityEngine): camera devices. There is no camera behind it: one back camera,
// "Camera 0", whose feed is blank (transparent black) at the requested size (640x480 when none is requested).

namespace UnityEngine
{
    /// <summary>
    /// Camera device and feed types: WebCamTexture.devices lists one fixed device, and a
    /// WebCamTexture only records the requested device, size and play state, with no frames behind
    /// it.
    /// </summary>
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public enum WebCamKind
    {
        WideAngle = 1,
        Telephoto = 2,
        ColorAndDepth = 3,
        UltraWideAngle = 4,
    }

    public struct WebCamDevice
    {
        internal string _name;

        public string name => _name;
        public bool isFrontFacing => false;
        public WebCamKind kind => WebCamKind.WideAngle;
        public string depthCameraName => null;
        public bool isAutoFocusPointSupported => false;

        public Resolution[] availableResolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 30 },
            new Resolution { width = 640, height = 480, refreshRate = 30 },
        };
    }

    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new[] { new WebCamDevice { _name = "Camera 0" } };

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle => 0;
        public bool videoVerticallyMirrored => false;

        public override int width => requestedWidth > 0 ? requestedWidth : 640;
        public override int height => requestedHeight > 0 ? requestedHeight : 480;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            this.deviceName = deviceName;
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
        }

        /// <summary>
        /// Play only sets the flag here, while Unity's Play starts the camera.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
    }
}
