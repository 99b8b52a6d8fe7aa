/*
 * Finds a touch screen among the machine's Plug and Play devices with a WMI query on
 * Win32_PnPEntity. It switches that device on or off by calling the WMI Enable or Disable method,
 * and reports whether its status reads OK. Listeners to TouchChanged learn of each switch counted
 * as successful.
 */
using System;
using System.Windows.Forms;
using System.Management;

namespace RalvoDor.MSO7000X.Touch
{
    public static class TouchController
    {
        private const string DeviceName = "符合 HID 标准的触摸屏";

        /// <summary>
        /// 触摸启用禁用变化事件，传入的参数为是否启用    
        /// </summary>
        public static event Action<bool> TouchChanged;
        public static bool EnableTouch(bool isEnable)
        {
            var device = GetDevice();
            if (device != null)
            {
                try
                {
                    var para = isEnable ? "Enable" : "Disable";
                    device.InvokeMethod(para, null);
                    TouchChanged?.Invoke(isEnable);
                    return true;
                }
                catch (NullReferenceException)
                {
                    // A NullReferenceException from the invoke still counts as a switch, so
                    // listeners are told and true is returned.
                    TouchChanged?.Invoke(isEnable);
                    return true;
                }

                catch(Exception)
                {
                    // Any other failure returns false without notifying listeners.
                    return false;
                }          
            }
            return false;
        }

        public static bool IsTouchable()
        {
            var device = GetDevice();
            if (device != null && device["Status"].ToString() == "OK")
                return true;
            return false;
        }

        private static ManagementObject GetDevice()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM win32_PnPEntity"))
            using (ManagementObjectCollection entities = searcher.Get())
            foreach (ManagementObject i in entities)
            {
                // The first device whose Name matches is returned; each non-matching entry is
                // disposed as the loop moves on, and null means no match.
                if (Convert.ToString(i["Name"]) == DeviceName)
                    return i;
                i.Dispose();
            }
            return null;
        }

    }
}
