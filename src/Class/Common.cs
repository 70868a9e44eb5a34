/*
 * Static helpers for the program. drawMask shades a canvas around a square region and outlines
 * that region with a circle. getConfig and getAbPath turn app settings into paths under the
 * application's base directory. The Run and kill methods start or stop external executables whose
 * paths come from the FFMPEGPATH and DARWIN settings. The three static Process fields are shared
 * state, so the Darwin, push and GPU-check methods reconfigure the same object on every call.
 * RunFFMPEGTask and RunCheckGpuTask block until the process exits, while RunEasyDArwin and
 * RunDarwinPushTask return once it starts.
 */
using System;
using System.Diagnostics;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Controls;
using System.Configuration;
using System.Net;

namespace CuttingSoftware2020.Class
{

    class Common
    {
        public static string root = AppDomain.CurrentDomain.BaseDirectory;

        public static Process EasyDArwin = new Process();
        public static Process EasyDArwinPush = new Process();
        public static Process FFMPEG = new Process();


        /// <summary>
        /// Covers the canvas with four gray rectangles that leave an ow-by-ow square centred on
        /// (ox, oy) uncovered, and draws a circle 4 units wider around it. Example on an 800×600
        /// canvas with ox=300, oy=200, ow=100: left is 250×600 at 0; top is 550×150 at x=250; right
        /// is 450×450 at (350,150); bottom is 100×350 at (250,250); the circle is 104 across at
        /// (248,148).
        /// </summary>
        public static void drawMask(double ox, double oy, double ow, Canvas canvas)
        {
            // Removes every child, so the mask replaces whatever was on the canvas and each call
            // redraws it from scratch.
            canvas.Children.Clear();
            // Reads Width and Height rather than the rendered size, so both must be set
            // explicitly; an unset value is NaN and makes the rectangle sizes NaN.
            double oCanvasW = canvas.Width;
            double oCanvasH = canvas.Height;

            // Alpha 100 of 255 keeps the gray partly see-through.
            var c_gray = Color.FromArgb(100, Colors.Gray.R, Colors.Gray.G, Colors.Gray.B);

            // 鼠标圈
            Ellipse mouse = new Ellipse();
            mouse.Width = ow + 4;
            mouse.Height = ow + 4;
            mouse.Stroke = new SolidColorBrush(c_gray);
            mouse.Fill = new SolidColorBrush(Colors.Transparent);
            mouse.SetValue(Canvas.LeftProperty, ox - ow / 2 - 2);
            mouse.SetValue(Canvas.TopProperty, oy - ow / 2 - 2);
            canvas.Children.Add(mouse);

            // left
            Rectangle r_left = new Rectangle();
            r_left.Fill = new SolidColorBrush(c_gray);
            // Clamps to zero when the square reaches past the left edge, keeping the width
            // non-negative.
            r_left.Width = ox - ow / 2 < 1 ? 0 : ox - ow / 2;
            r_left.Height = oCanvasH;
            r_left.SetValue(Canvas.LeftProperty, (double)0);
            r_left.SetValue(Canvas.TopProperty, (double)0);
            canvas.Children.Add(r_left);

            // top
            Rectangle r_top = new Rectangle();
            r_top.Fill = new SolidColorBrush(c_gray);
            r_top.Width = oCanvasW - r_left.Width;
            r_top.Height = oy - ow / 2 < 1 ? 1 : oy - ow / 2;
            r_top.SetValue(Canvas.LeftProperty, r_left.Width);
            r_top.SetValue(Canvas.TopProperty, (double)0);
            canvas.Children.Add(r_top);

            // right
            Rectangle r_right = new Rectangle();
            r_right.Fill = new SolidColorBrush(c_gray);
            r_right.Width = oCanvasW - (ox + ow / 2) < 0 ? 0 : oCanvasW - (ox + ow / 2);
            r_right.Height = oCanvasH - r_top.Height;
            r_right.SetValue(Canvas.LeftProperty, ox + ow / 2);
            r_right.SetValue(Canvas.TopProperty, r_top.Height);
            canvas.Children.Add(r_right);

            // bot
            Rectangle r_bot = new Rectangle();
            r_bot.Fill = new SolidColorBrush(c_gray);
            // The bottom piece spans only the square's width, because the right piece already
            // covers everything below and to the right of it.
            r_bot.Width = ow;
            r_bot.Height = oCanvasH - (oy + ow / 2) < 0 ? 0 : oCanvasH - (oy + ow / 2);
            r_bot.SetValue(Canvas.LeftProperty, r_left.Width);
            r_bot.SetValue(Canvas.TopProperty, oy + ow / 2);
            canvas.Children.Add(r_bot);
        }

        public static string getConfig(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static string GetIpAddress()
        {
            string hostName = Dns.GetHostName();
            // Returns whichever address the resolver lists first, which may be IPv4 or IPv6; an
            // empty list throws IndexOutOfRangeException.
            IPHostEntry ipEntry = Dns.GetHostByName(hostName);
            IPAddress[] ips = ipEntry.AddressList;
            return ips[0].ToString();
        }

        public static string getAbPath(string key)
        {
            // Plain concatenation, so the setting must be relative with no leading separator,
            // since BaseDirectory already ends with one; a missing key yields root itself.
            return root + getConfig(key);
        }

        /// <summary>
        /// 执行某个外部的可执行程序
        /// </summary>
        public static void RunFFMPEGTask(string Parameters)
        {
            Process videoConvertor = new Process();
            videoConvertor.StartInfo.FileName = getAbPath("FFMPEGPATH");
            videoConvertor.StartInfo.Arguments = Parameters;
            videoConvertor.StartInfo.UseShellExecute = false;
            videoConvertor.StartInfo.CreateNoWindow = true;
            videoConvertor.Start();
            Console.WriteLine("\n开始转码...\n");
            // Blocks the calling thread until ffmpeg exits; if called on the UI thread, the window
            // stops responding meanwhile.
            videoConvertor.WaitForExit();
            videoConvertor.Close();
        }

        /// <summary>
        /// 开始Easydarwin进程
        /// </summary>
        public static void RunEasyDArwin()
        {
            EasyDArwin.StartInfo.FileName = getAbPath("DARWIN");
            EasyDArwin.StartInfo.UseShellExecute = false;
            EasyDArwin.StartInfo.CreateNoWindow = true;
            EasyDArwin.Start();
            Console.WriteLine("\n开始Darwin...\n");
        }

        /// <summary>
        /// 删除进程
        /// </summary>
        /// <param name="processName"></param>
        public static void KillProcess(string processName)
        {
            try
            {
                foreach (Process p in Process.GetProcessesByName(processName))
                {
                    // CloseMainWindow only asks the process to close and returns false when it has
                    // no main window, so windowless processes are killed outright.
                    if (!p.CloseMainWindow())
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop, so later matching processes stay running.
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// 推送屏幕到Darwin
        /// </summary>
        public static void RunDarwinPushTask(string Parameters)
        {
            // Close frees the handle from a previous start without ending that process, letting
            // the same static object be reused.
            EasyDArwinPush.Close();
            EasyDArwinPush.StartInfo.FileName = getAbPath("FFMPEGPATH");
            EasyDArwinPush.StartInfo.Arguments = Parameters;
            EasyDArwinPush.StartInfo.UseShellExecute = false;
            EasyDArwinPush.StartInfo.CreateNoWindow = true;
            EasyDArwinPush.Start();
            Console.WriteLine("\n开始录屏...\n");
        }

        /// <summary>
        /// 获取GPU加速列表
        /// </summary>
        public static void RunCheckGpuTask(string Parameters)
        {
            FFMPEG.Close();
            FFMPEG.StartInfo.FileName = getAbPath("FFMPEGPATH");
            FFMPEG.StartInfo.Arguments = Parameters;
            FFMPEG.StartInfo.UseShellExecute = false;
            FFMPEG.StartInfo.CreateNoWindow = true;
            FFMPEG.Start();
            FFMPEG.WaitForExit();
            FFMPEG.Close();
            Console.WriteLine("\nGPU检查...\n");
        }

        /// <summary>
        /// 关闭进程
        /// </summary>
        /// <param name="proName"></param>
        public static void killProcessByName(String proName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(proName);
                for (int i = 0; i < processes.Length; i++)
                {
                    // Kills without first asking windows to close; an exception stops the loop and
                    // is swallowed, leaving later matches running.
                    processes[i].Kill();
                }
            }
            catch (Exception)
            {

            }
        }
    }

}
