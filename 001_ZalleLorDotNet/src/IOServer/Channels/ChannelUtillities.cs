using ZalleLor.DotNet.IOServer.Global;
using ZalleLor.DotNet.XPSetup;
using System;

namespace ZalleLor.DotNet.IOServer.Channels
{
    /// <summary>
    /// Holds the sensor-failure handling mode and general detection flag for a channel.
    /// </summary>
    public class ChannelUtillities
    {
        /// <summary>
        /// ChannelUtillities internal structure for save channel numbers and the sensor failure and general detection settings
        /// </summary>
        public CHANNEL_UTILLITIES m_cuChannelItems;

        /// <summary>
        /// constructor
        /// </summary>
        public ChannelUtillities()
        {
            m_cuChannelItems.ulHandle_Channels = 0;
            m_cuChannelItems.ulTimeDelay = 0;
            // General sensor-failure detection defaults to on, and handling mode 0 defaults to
            // showing min/max on failure.
            m_cuChannelItems.bAlarm_Gen = true;
        }

        public Byte IsDisplayMINWithSensorFail()
        {
            // Modes 0, 3 and 5 display min/max on sensor failure. Mode 3 also keeps updating the
            // value, so the two checks overlap.
            if (m_cuChannelItems.ulHandle_Channels == 0 ||
                m_cuChannelItems.ulHandle_Channels == 3 ||
                m_cuChannelItems.ulHandle_Channels == 5)
            {
                return 1;  //Display Min/Max with sensor failure
            }
            else
            {
                return 0;  //Normal display (use as is)
            }
        }

        public bool IsGeneralSensFailDetectOn()
        {
            return m_cuChannelItems.bAlarm_Gen;
        }

        public bool IsValueUpdateWithSensorFailOn()
        {
            // Modes 2, 3 and 4 keep updating the value during a sensor failure; all others freeze
            // it.
            if (m_cuChannelItems.ulHandle_Channels == 2 ||
                m_cuChannelItems.ulHandle_Channels == 3 ||
                m_cuChannelItems.ulHandle_Channels == 4)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
