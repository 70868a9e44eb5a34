/*
 * Shows the startup window and replaces the itip_1 label's text only when the thread's culture is
 * exactly zh-CN.
 */
using System.Windows;
using System.Threading;

namespace CuttingSoftware2020
{
    public partial class InitWindow : Window
    {

        public InitWindow()
        {
            InitializeComponent();
            if (IsChineseSimple())
            {
                itip_1.Content = "Initializing... ";
            }
        }

        public static bool IsChineseSimple()
        {
            // This is an exact name match, so zh-Hans or zh-TW return false.
            return Thread.CurrentThread.CurrentCulture.Name == "zh-CN";
        }
    
        
    }
}
