// Stand-in for AForge.Video and AForge.Video.DirectShow: one camera, listed only when the environment variable
// SECURITY_CAMERA_IMAGE names a picture file; its frames are that picture, read anew for each frame.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; set; }
        public string MonikerString { get; set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            string picture = Environment.GetEnvironmentVariable("SECURITY_CAMERA_IMAGE");
            if (category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(picture))
                Add(new FilterInfo { Name = "Camera (" + System.IO.Path.GetFileName(picture) + ")", MonikerString = picture });
        }
    }

    public class VideoCaptureDevice
    {
        readonly string picture;
        Thread thread;
        volatile bool stop;

        public VideoCaptureDevice() { }

        public VideoCaptureDevice(string deviceMoniker) { picture = deviceMoniker; }

        public event NewFrameEventHandler NewFrame;

        public bool IsRunning => thread != null && thread.IsAlive;

        // Frames arrive on a background thread, about 10 a second, until Stop; each frame is disposed after the handlers.
        public void Start()
        {
            stop = false;
            thread = new Thread(() =>
            {
                while (!stop)
                {
                    using (var frame = new Bitmap(picture))
                        NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            stop = true;
            thread?.Join();
        }
    }
}
