using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Net;

// SciCam SDK引用
using ObvaRix.Net;

//开发用VisionPro 8.4 开发环境为VS2013 ，环境搭建(win7 x64平台)
// 1、安装VC++ runtime redistributable with Microsoft Visual Studio 2012 Update 1;
// 2、安装VisionPro 8.4 Runtime
// 3、创建项目
//  1）添加SciCam SDK开发包中的 SciCam.Net.dll和VisionPro 的 Cognex.VisionPro.dll;
//  2）VisionPro的VC++运行库中的dll按照x64或者x86拷贝到可执行文件同级目录下
//  3）SciCam.Net.dll中的相关Assembly属性请勿修改！
//  4）拷贝SciCam SDK运行时依赖库，list：
//      U3V：SciCamU3VTL.dll / SciCamU3VDS.dll
//      GIGE：SciCamGVTL.dll / SciCamGVDS.dll

namespace BaseDemo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Filled by DiscoveryDevices. OpenDevice indexes pDevInfo with the device combo box's
        /// selected index, so the combo must hold exactly one entry per list element, in list
        /// order.
        /// </summary>
        SciCam.SCI_DEVICE_INFO_LIST m_stDevList = new SciCam.SCI_DEVICE_INFO_LIST();
        private SciCam m_currentDev = new SciCam();
        private bool m_bDeviceReady = false;
        private bool m_bDeviceOpened = false;
        /// <summary>
        /// Set only after the camera accepted StartGrabbing, so Stop and the save buttons are
        /// enabled only while acquisition runs.
        /// </summary>
        private bool m_bStartGrabbing = false;
        private Thread m_hGrabThread = null;
        /// <summary>
        /// Loop flag of the grab thread. StopGrabbing clears it, and so does StartGrabbing when the
        /// camera refuses to start. The thread leaves its loop only after the Grab call in progress
        /// returns.
        /// </summary>
        private bool m_bThreadState = false;
        /// <summary>
        /// Pending one-shot save request. Type_NONE means nothing is pending. A save button sets a
        /// type, and SaveImage clears it after handling the next frame.
        /// </summary>
        private enum ImageSaveType
        {
            Type_NONE = 0,
            Type_BMP = 1,
            Type_JPG = 2,
            Type_TIFF = 3,
            Type_PNG = 4
        }
        private ImageSaveType m_imageSaveType;
        /// <summary>
        /// Guards m_imageSaveType between the UI thread, which sets it from the save buttons, and
        /// the grab thread, which reads and clears it in SaveImage. The read and the reset happen
        /// under one lock, so a click cannot be cleared without being served.
        /// </summary>
        private static System.Threading.Mutex mutex = new System.Threading.Mutex();

        public Form1()
        {
            InitializeComponent();
            // Discovery runs inside the constructor, so its message boxes appear before the form
            // is shown.
            DiscoveryDevices();
            RefreshWindow();
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        #region 用户函数
        //show message box
        private void ShowMsg(string msg, UInt32 nErrorNum)
        {
            // Builds "msg: Error code = N: " plus a text for each known code. Code 0 appends "
            // Success." to the bare message, so ShowMsg("Please select a device first!", 0) reads
            // "Please select a device first! Success."; an unknown code keeps only the number.
            string strErrorInfo;

            if (nErrorNum == 0)
            {
                strErrorInfo = msg;
            }
            else
            {
                strErrorInfo = msg + ": Error code = " + string.Format("{0}",nErrorNum) + ": ";
            }

            switch (nErrorNum)
            {
                case SciCam.OBVARIX_OK: strErrorInfo += " Success."; break;
                case SciCam.SCI_ERR_CAMERA_INCORRECT_INIT_OBJECT: strErrorInfo += " Incorrect initialization object."; break;
                case SciCam.SCI_ERR_CAMERA_PARAM_INVALID: strErrorInfo += " Parameter is invalid."; break;
                case SciCam.SCI_ERR_CAMERA_SDK_VERSION_MISMATCH: strErrorInfo += " SDK version mismatch."; break;
                case SciCam.SCI_ERR_CAMERA_UNKNOW: strErrorInfo += " Unknow error."; break;
                case SciCam.SCI_ERR_CAMERA_FUNCTION_CONFLICT: strErrorInfo += " Function or interface call conflict."; break;
                case SciCam.SCI_ERR_CAMERA_ENUM_DEVICES_FAILED: strErrorInfo += " Failed to search camera."; break;
                case SciCam.SCI_ERR_CAMERA_MODIFY_IP_ADDRESS_FAILED: strErrorInfo += " Failed to modify camera ip address."; break;
                case SciCam.SCI_ERR_CAMERA_SET_PERSISTENT_IP_FAILED: strErrorInfo += " Failed to modify persistent camera ip address."; break;
                case SciCam.SCI_ERR_CAMERA_CREATE_FAILED: strErrorInfo += " Failed to create a camera object."; break;
                case SciCam.SCI_ERR_CAMERA_EXCEPTION: strErrorInfo += " Camera operation exception."; break;
                case SciCam.SCI_ERR_CAMERA_NOT_FOUND: strErrorInfo += " Cannot to find camera."; break;
                case SciCam.SCI_ERR_CAMERA_OFFLINE: strErrorInfo += " Camera is offline."; break;
                case SciCam.SCI_ERR_CAMERA_OPEN_FAILED: strErrorInfo += " Failed to open camera."; break;
                case SciCam.SCI_ERR_CAMERA_NOT_MISMATCHACQ: strErrorInfo += " Camera mismatch witch ACQ."; break;
                case SciCam.SCI_ERR_CAMERA_NOT_SUPPORT: strErrorInfo += " Camera does not support."; break;
                case SciCam.SCI_ERR_CAMERA_NOT_OPEN: strErrorInfo += " Camera isn't open."; break;
                case SciCam.SCI_ERR_CAMERA_ALLREADY_OPEN: strErrorInfo += " Camera allready open."; break;
                case SciCam.SCI_ERR_CAMERA_OCCUPANCY: strErrorInfo += " Camera occupied by another device."; break;
                case SciCam.SCI_ERR_CAMERA_ROMOVED: strErrorInfo += " The camera was removed."; break;
                case SciCam.SCI_ERR_CAMERA_START_GRAB_FAILED: strErrorInfo += " Failed to start grab."; break;
                case SciCam.SCI_ERR_CAMERA_NOT_GRABBING: strErrorInfo += " Camera isn't grabbing."; break;
                case SciCam.SCI_ERR_CAMERA_ALREADY_GRABBING: strErrorInfo += " Camera is grabbing."; break;
                case SciCam.SCI_ERR_CAMERA_GRAB_FAILED: strErrorInfo += " Camera grab failed."; break;
                case SciCam.SCI_ERR_CAMERA_GRAB_TIMEOUT: strErrorInfo += " Grab image timeout."; break;
                case SciCam.SCI_ERR_CAMERA_TRIGGER_WAIT_FAILED: strErrorInfo += " Wait for trigger failed."; break;
                case SciCam.SCI_ERR_CAMERA_SOFTWARE_TRIGGER_FAILED: strErrorInfo += " Failed to set software trigger."; break;
                case SciCam.SCI_ERR_CAMERA_GRAB_EXCEPTION: strErrorInfo += " Camera grab image exception."; break;
                case SciCam.SCI_ERR_CAMERA_GRAB_INTERRUPTED: strErrorInfo += " Capture interrupted."; break;
                case SciCam.SCI_ERR_CAMERA_GRAB_INSUFFICIENT_BUFFER: strErrorInfo += " Insufficient buffer for capture."; break;
                case SciCam.SCI_ERR_CAMERA_SET_VALUE_FAILED: strErrorInfo += " Failed to set parameter value."; break;
                case SciCam.SCI_ERR_CAMERA_GET_VALUE_FAILED: strErrorInfo += " Failed to Get parameter value."; break;
                case SciCam.SCI_ERR_CAMERA_SEND_CMD_FAILED: strErrorInfo += " Failed to send command."; break;
                case SciCam.SCI_ERR_CAMERA_WRONG_ACK: strErrorInfo += " Get ACK failed, maybe result of wrong IP."; break;
                case SciCam.SCI_ERR_CAMERA_FILE_OPEN_FAILED: strErrorInfo += " Open camera configuration file error."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_XML_TYPE: strErrorInfo += " XML type error."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_NAME_INVALID: strErrorInfo += " Node name is invalid."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_READ_FORBIDDEN: strErrorInfo += " Node is forbidden to read."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN: strErrorInfo += " Node is forbidden to write."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_TYPE_INVALID: strErrorInfo += " Node type is invalid."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_TYPE_UNMATCH: strErrorInfo += " Node type is unmatched."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_VALUE: strErrorInfo += " The value of node is wrong."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_MAP_INVALID: strErrorInfo += " Failed to access the node map."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_GET_ROOT_NODE_FAILED: strErrorInfo += " Failed to get root node."; break;
                case SciCam.SCI_ERR_CAMERA_NODE_TRAVERSE: strErrorInfo += " Failed to traverse nodes."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_INVALID: strErrorInfo += " Image data is invalid."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_CREATE_FAILED: strErrorInfo += " Failed to create image file."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT: strErrorInfo += " Image type does not support."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_NOT_COMPLETE: strErrorInfo += " Grab Image not complete."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_DATACONVERT_FAILED: strErrorInfo += " Failed to convert to image."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_FORMAT: strErrorInfo += " Image format is wrong."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_GET_PROPERTY: strErrorInfo += " Failed to get image properties (e.g., width, height)."; break;
                case SciCam.SCI_ERR_CAMERA_IMAGE_OUT_OF_BOUNDS: strErrorInfo += " Image data out of bounds."; break;
                case SciCam.SCI_ERR_CAMERA_CHUNKDATA_EMPTY: strErrorInfo += " Chunk data is empty."; break;
                case SciCam.SCI_ERR_CAMERA_CHUNKDATA_LENGTH: strErrorInfo += " Chunk data length is abnormal."; break;
                case SciCam.SCI_ERR_CAMERA_CHUNKDATA_PARSING_EXCEPTION: strErrorInfo += " Chunk parsing exception."; break;
                case SciCam.SCI_ERR_CAMERA_MEMORY_ALLOCATION_FAILED: strErrorInfo += " Memory allocation failed."; break;
                case SciCam.SCI_ERR_CAMERA_APPEND_BUFFER_FAILED: strErrorInfo += " Failed to append buffer."; break;
                case SciCam.SCI_ERR_CAMERA_SYSTEM_RESOURCE_EXHAUSTED: strErrorInfo += " System resource exhausted."; break;
                case SciCam.SCI_ERR_CAMERA_INSUFFICIENT_MEMORY_LENGTH: strErrorInfo += " Insufficient memory length at the target address."; break;
                case SciCam.SCI_ERR_CAMERA_GET_CTI_OBJECT_NULL: strErrorInfo += " Failed to get CTI object."; break;
                case SciCam.SCI_ERR_CAMERA_GET_ANY_PORT_FAILED: strErrorInfo += " Failed to get any port (card port, data stream port, or device port) is null."; break;
                case SciCam.SCI_ERR_CAMERA_GET_IF_PORT_FAILED: strErrorInfo += " Failed to get IF port."; break;
                case SciCam.SCI_ERR_CAMERA_GET_DEVICE_PORT_FAILED: strErrorInfo += " Failed to get device port."; break;
                case SciCam.SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_PORT_FAILED: strErrorInfo += " Failed to get device data stream port."; break;
                case SciCam.SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_FAILED: strErrorInfo += " Failed to get device data stream."; break;
                case SciCam.SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_COUNT_ZERO: strErrorInfo += " Device data stream count is zero."; break;
                case SciCam.SCI_ERR_CAMERA_GET_DATA_STREAM_ID_FAILED: strErrorInfo += " Failed to get device data stream ID."; break;
                case SciCam.SCI_ERR_CAMERA_OPEN_DATA_STREAM_FAILED: strErrorInfo += " Failed to open data stream."; break;
                case SciCam.SCI_ERR_CAMERA_NODEMAP_NULL: strErrorInfo += " Device nodemap is null."; break;
                case SciCam.SCI_ERR_CAMERA_PAYLOAD_SIZE_INVALID: strErrorInfo += " Invalid payload size."; break;
                case SciCam.SCI_ERR_CAMERA_REGISTER_IMAGE_EVENT_FAILED: strErrorInfo += " Failed to register image event."; break;
                case SciCam.SCI_ERR_CAMERA_CTI: strErrorInfo += " CTI error."; break;
                case SciCam.SCI_ERR_CAMERA_DS: strErrorInfo += " DS error."; break;
                case SciCam.SCI_ERR_CAMERA_GEN_TL_EVENT: strErrorInfo += " GenTL Event error."; break;
                case SciCam.SCI_ERR_CAMERA_BUF: strErrorInfo += " Buf error."; break;
                default: break;
            }
            System.Windows.Forms.MessageBox.Show(strErrorInfo, "BaseDemo");
        }

        //update the state of UI
        private void RefreshWindow()
        {
            // Every Enabled state below is derived from the three flags alone, so call this after
            // any flag change.
            comboBox_devList.Enabled = (m_bDeviceReady && !m_bDeviceOpened);

            button_open.Enabled = (m_bDeviceReady && !m_bDeviceOpened);
            button_close.Enabled = m_bDeviceOpened;

            radioButton_continusMode.Enabled = (m_bDeviceOpened && !m_bStartGrabbing);
            radioButton_triggerMode.Enabled = (m_bDeviceOpened && !m_bStartGrabbing);

            button_startGrabbing.Enabled = (m_bDeviceOpened && !m_bStartGrabbing);
            button_stopGrabbing.Enabled = (m_bDeviceOpened && m_bStartGrabbing);

            checkBox_softwareTrigger.Enabled = m_bDeviceOpened;
            // Execute follows the software-trigger box; the box's CheckedChanged handler calls
            // RefreshWindow to keep this current.
            button_execute.Enabled = (m_bDeviceOpened && checkBox_softwareTrigger.Checked);

            button_saveBMP.Enabled = (m_bDeviceOpened && m_bStartGrabbing);
            button_saveJPG.Enabled = (m_bDeviceOpened && m_bStartGrabbing);
            button_saveTIFF.Enabled = (m_bDeviceOpened && m_bStartGrabbing);
            button_savePNG.Enabled = (m_bDeviceOpened && m_bStartGrabbing);

            comboBox_pixelFormat.Enabled = (m_bDeviceOpened && !m_bStartGrabbing);
            textBox_exposure.Enabled = m_bDeviceOpened;
            textBox_gain.Enabled = m_bDeviceOpened;
            // Always disabled, so frame rate can only be displayed in this form.
            textBox_frameRate.Enabled = false;
            button_getParameter.Enabled = m_bDeviceOpened;
            button_setParameter.Enabled = m_bDeviceOpened;
        }

        //update trigger mode status
        private void RefreshTriggerModeStatus()
        {
            // Reads TriggerMode and mirrors it onto the radio buttons. If the read fails, stVal
            // stays empty and no item matches, so the UI falls back to continuous mode.
            UInt32 nErrorNum;
            string strVal = "Off";
            SciCam.SCI_NODE_VAL_ENUM stVal = new SciCam.SCI_NODE_VAL_ENUM();

            nErrorNum = m_currentDev.GetEnumValue("TriggerMode", ref stVal);
            if(0 != nErrorNum)
            {
                ShowMsg("Get TriggerMode failed", nErrorNum);
            }

            // The current value is matched by its numeric val and shown by its desc text. Any desc
            // other than "Off" counts as trigger mode.
            for (int i = 0; i < stVal.itemCount; i++)
            {
                if (stVal.nVal == stVal.items[i].val)
                {
                    strVal = stVal.items[i].desc;
                    break;
                }
            }

            if (strVal == "Off")
            {
                // Setting Checked here fires the radio CheckedChanged handlers, which write
                // TriggerMode back to the camera and toggle the software-trigger box.
                radioButton_continusMode.Checked = true;
                radioButton_triggerMode.Checked = false;
                // This Enabled value lasts only until the next RefreshWindow, which sets the box
                // from m_bDeviceOpened alone.
                checkBox_softwareTrigger.Enabled = false;
            }
            else
            {
                radioButton_continusMode.Checked = false;
                radioButton_triggerMode.Checked = true;
                checkBox_softwareTrigger.Enabled = true;
            }
        }

        //get pixel format
        private void GetPixelFormat()
        {
            UInt32 nErrorNum;
            int index = 0;
            string strVal;
            // Clearing the list and then setting SelectedIndex fires SelectedIndexChanged, so
            // reading the format also writes it back through SetPixelFormat.
            comboBox_pixelFormat.Items.Clear();
            SciCam.SCI_NODE_VAL_ENUM stVal = new SciCam.SCI_NODE_VAL_ENUM();

            nErrorNum = m_currentDev.GetEnumValue("PixelFormat", ref stVal);
            if (0 == nErrorNum)
            {
                for (int i = 0; i < stVal.itemCount; i++)
                {
                    strVal = stVal.items[i].desc;
                    comboBox_pixelFormat.Items.Add(strVal);

                    // If no item matches the current value, index stays 0, so the first listed
                    // format is selected and then written to the camera.
                    if (stVal.nVal == stVal.items[i].val)
                    {
                        index = i;
                    }
                }
                comboBox_pixelFormat.SelectedIndex = index;
            }
        }

        //set pixel format
        private UInt32 SetPixelFormat()
        {
            UInt32 nErrorNum = 0;
            // With nothing selected, no write is made and 0 is returned. The item text is the enum
            // desc filled in by GetPixelFormat, and it is sent as the string value.
            int index = comboBox_pixelFormat.SelectedIndex;

            if (-1 != index)
            {
                string strVal = comboBox_pixelFormat.SelectedItem.ToString();
                nErrorNum = m_currentDev.SetEnumValueByString("PixelFormat", strVal);
            }

            return nErrorNum;
        }

        //get ExposureTime value
        private UInt32 GetExposureTime()
        {
            //获取整型和浮点型节点时，需要调用相同类型的方式获取，节点类型区分使用不同接口
            string[] ExposureTimeNode = { "ExposureTime", "ExposureTimeAbs", "ExposureTimeRaw" };
            // Tries each node name in order, and for each name the integer read before the float
            // read. The first success fills the text box and ends the loop. When every attempt
            // fails, the box keeps its old text and the last error code is returned. For example,
            // a camera with a float ExposureTime fails the integer read and succeeds on the float
            // read of the first name.
            UInt32 nRet = 0;
            //部分浮点节点的实际值可能为整型  OR  浮点型，先获取整型，获取不成功再获取浮点型
            for (int i = 0; i < ExposureTimeNode.Count(); i++)
            {
                SciCam.SCI_NODE_VAL_INT stIntValue = new SciCam.SCI_NODE_VAL_INT();
                nRet = m_currentDev.GetIntValue(ExposureTimeNode[i], ref stIntValue);
                if (0 != nRet)
                {
                    SciCam.SCI_NODE_VAL_FLOAT stFloatValue = new SciCam.SCI_NODE_VAL_FLOAT();
                    nRet = m_currentDev.GetFloatValue(ExposureTimeNode[i], ref stFloatValue);
                    if (0 == nRet)
                    {
                        this.textBox_exposure.Text = stFloatValue.dVal.ToString();
                        break;
                    }
                }
                else
                {
                    this.textBox_exposure.Text = stIntValue.nVal.ToString();
                    break;
                }
            }

            return nRet;
        }

        //set ExposureTime value
        private UInt32 SetExposureTime()
        {
            //获取整型和浮点型节点时，需要调用相同类型的方式获取，节点类型区分使用不同接口
            string[] ExposureTimeNode = { "ExposureTime", "ExposureTimeAbs", "ExposureTimeRaw" };
            // Text that is not a number writes nothing and returns 0, so SetParameter shows no
            // error. Otherwise names are tried in order, an integer write first and then a float
            // write, stopping at the first success; text that is not a whole number, such as
            // "1500.5", skips the integer write. If all fail, the last error is returned.
            UInt32 nRet = 0;
            string Value = textBox_exposure.Text;              //获取界面的设置的值
            int nValue = 0;
            bool bParse = int.TryParse(Value, out nValue);    //判断当前输入值是否整型
            if (bParse || double.TryParse(Value, out _))
            {
                //部分浮点节点可以用整型和浮点型两种方式设置
                for (int i = 0; i < ExposureTimeNode.Count(); i++)
                {
                    nRet = int.TryParse(Value, out nValue) ? m_currentDev.SetIntValue(ExposureTimeNode[i], nValue) : SciCam.SCI_ERR_CAMERA_NODE_VALUE;
                    if (0 != nRet)
                    {
                        double dValue = 0;
                        bParse = double.TryParse(Value, out dValue);    //判断当前输入值是否浮点型
                        if (bParse)
                        {
                            nRet = m_currentDev.SetFloatValue(ExposureTimeNode[i], dValue);
                            if (0 == nRet)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

            }
            return nRet;
        }

        //get Gain value
        private UInt32 GetGain()
        {
            string[] GainNode = { "Gain", "GainRaw" };
            // Same order as GetExposureTime: integer before float for each name, the first success
            // wins, and the last error is returned when all fail.
            UInt32 nRet = 0;
            for (int i = 0; i < GainNode.Count(); i++)
            {
                SciCam.SCI_NODE_VAL_INT stIntValue = new SciCam.SCI_NODE_VAL_INT();
                nRet = m_currentDev.GetIntValue(GainNode[i], ref stIntValue);
                if (0 != nRet)
                {
                    SciCam.SCI_NODE_VAL_FLOAT stFloatValue = new SciCam.SCI_NODE_VAL_FLOAT();
                    nRet = m_currentDev.GetFloatValue(GainNode[i], ref stFloatValue);
                    if (0 == nRet)
                    {
                        this.textBox_gain.Text = stFloatValue.dVal.ToString();
                        break;
                    }
                }
                else
                {
                    this.textBox_gain.Text = stIntValue.nVal.ToString();
                    break;
                }
            }

            return nRet;
        }

        //set Gain value
        private UInt32 SetGain()
        {
            string[] GainNode = { "Gain", "GainRaw" };
            // Same rules as SetExposureTime, including that text that is not a number writes
            // nothing and returns 0.
            UInt32 nRet = 0;
            string Value = textBox_gain.Text;              //获取界面的设置的值
            int nValue = 0;
            bool bParse = int.TryParse(Value, out nValue);    //判断当前输入值是否整型
            if (bParse || double.TryParse(Value, out _))
            {
                for (int i = 0; i < GainNode.Count(); i++)
                {
                    nRet = int.TryParse(Value, out nValue) ? m_currentDev.SetIntValue(GainNode[i], nValue) : SciCam.SCI_ERR_CAMERA_NODE_VALUE;
                    if (0 != nRet)
                    {
                        double dValue = 0;
                        bParse = double.TryParse(Value, out dValue);    //判断当前输入值是否浮点型
                        if (bParse)
                        {
                            nRet = m_currentDev.SetFloatValue(GainNode[i], dValue);
                            if (0 == nRet)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }

            }
            return nRet;
        }

        //get FrameRate value
        private UInt32 GetFrameRate()
        {
            //增加开启帧率控制节点，可以通过AcquisitionFrameRateEnable节点判断当前节点是否可用
            //AcquisitionFrameRateEnable false的情况下，设置相机设置帧率无效。
            //AcquisitionFrameRateEnable true的情况下，相机按照设置帧率采集
            //AcquisitionFrameRateEnable 设置false的情况下，在ResultingFrameRate节点设置外触发，相机会按外触发输入的实际帧率采集
            string[] FrameRateNode = { "ResultingFrameRate", "ResultingFrameRateAbs", "AcquisitionActualFrameRate" };
            // Frame-rate nodes are read as float only; the first name that reads fills the box.
            UInt32 nRet = 0;

            for (int i = 0; i < FrameRateNode.Count(); i++)
            {
                SciCam.SCI_NODE_VAL_FLOAT stFloatValue = new SciCam.SCI_NODE_VAL_FLOAT();
                nRet = m_currentDev.GetFloatValue(FrameRateNode[i], ref stFloatValue);
                if (0 == nRet)
                {
                    this.textBox_frameRate.Text = stFloatValue.dVal.ToString();
                    break;
                }
            }
            return nRet;
        }

        //set FrameRate value
        private UInt32 SetFrameRate()
        {
            string[] FrameRateNode = { "ResultingFrameRate", "ResultingFrameRateAbs", "AcquisitionActualFrameRate" };
            UInt32 nRet = 0;

            // The rate is written only after AcquisitionFrameRateEnable is set true. If that
            // fails, its error is returned and no rate is written. Unparsable text leaves nRet at
            // 0.
            nRet = m_currentDev.SetBoolValue("AcquisitionFrameRateEnable", true);
            if (0 == nRet)
            {
                for (int i = 0; i < FrameRateNode.Count(); i++)
                {
                    double dValue = 0;
                    bool bParse = double.TryParse(textBox_frameRate.Text, out dValue);    //判断当前输入值是否浮点型
                    if (bParse)
                    {
                        nRet = m_currentDev.SetFloatValue(FrameRateNode[i], dValue);
                        if (0 == nRet)
                        {
                            break;
                        }
                    }
                }
            }
            return nRet;
        }

        //get parameter
        private void GetParameter()
        {
            // Each parameter is read independently; a failure shows its own message and does not
            // stop the next read.
            UInt32 nErrorNum = GetExposureTime();
            if (0 != nErrorNum)
            {
                ShowMsg("Get ExposureTime failed", nErrorNum);
            }

            nErrorNum = GetGain();
            if (0 != nErrorNum)
            {
                ShowMsg("Get Gain failed", nErrorNum);
            }

            nErrorNum = GetFrameRate();
            if (0 != nErrorNum)
            {
                ShowMsg("FrameRate failed", nErrorNum);
            }
        }

        //set parameter
        private void SetParameter()
        {
            //set ExposureTime
            UInt32 nErrorNum = SetExposureTime();
            // Exposure and gain are written independently; SetParameter does not write the frame
            // rate.
            if (0 != nErrorNum)
            {
                ShowMsg("Set ExposureTime failed", nErrorNum);
            }

            //set Gain
            nErrorNum = SetGain();
            if (0 != nErrorNum)
            {
                ShowMsg("Set Gain failed", nErrorNum);
            }
        }

        //IPv4 address to string
        private string IpToString(UInt32 ip)
        {
            return new IPAddress(ip).ToString();
        }

        //discovery devices
        private void DiscoveryDevices()
        {
            SciCam.SCI_DEVICE_INFO stDevInfo = new SciCam.SCI_DEVICE_INFO();
            SciCam.SCI_DEVICE_GIGE_INFO stGEinfo = new SciCam.SCI_DEVICE_GIGE_INFO();
            SciCam.SCI_DEVICE_USB3_INFO stU3info = new SciCam.SCI_DEVICE_USB3_INFO();

            GC.Collect();

            //clear device list
            comboBox_devList.Items.Clear();

            // One call covers every transport type.
            UInt32 nErrorNum = SciCam.DiscoveryDevices(ref m_stDevList, (uint)SciCam.SciCamTLType.SciCam_TLType_All);
            // On failure, or when no device is found, the combo stays empty and m_bDeviceReady
            // stays false, which keeps Open disabled.
            if (0 != nErrorNum)
            {
                ShowMsg("Discovery devices failed!", nErrorNum);
                m_bDeviceReady = false;
                RefreshWindow();
                return;
            }

            if (0 == m_stDevList.count)
            {
                ShowMsg("Discovery devices Success, but found 0 device.", 0);
                m_bDeviceReady = false;
                RefreshWindow();
                return;
            }

            // The "[i]" prefix is the index into pDevInfo. Only GigE and USB entries are added,
            // so OpenDevice reads this index back from the prefix.
            for (int i = 0; i < m_stDevList.count; i++)
            {
                stDevInfo = m_stDevList.pDevInfo[i];
                SciCam.SciCamTLType TLType = stDevInfo.tlType;
                if (TLType == SciCam.SciCamTLType.SciCam_TLType_Gige)
                {
                    stGEinfo = (SciCam.SCI_DEVICE_GIGE_INFO)SciCam.ByteToStruct(stDevInfo.info.gigeInfo, typeof(SciCam.SCI_DEVICE_GIGE_INFO));
                    string strModelName = stGEinfo.modelName;
                    string strSerialNumber = stGEinfo.serialNumber;
                    string strIP = IpToString(stGEinfo.ip);
                    string str = string.Format("[{0}] GigE: {1}({2})----[{3}]",i, strModelName, strSerialNumber, strIP);
                    //insert into comboBox
                    comboBox_devList.Items.Add(str);
                }
                else if (TLType == SciCam.SciCamTLType.SciCam_TLType_Usb3)
                {
                    stU3info = (SciCam.SCI_DEVICE_USB3_INFO)SciCam.ByteToStruct(stDevInfo.info.usb3Info, typeof(SciCam.SCI_DEVICE_USB3_INFO));
                    string strModelName = stU3info.modelName;
                    string strSerialNumber = stU3info.serialNumber;
                    string str = string.Format("[{0}] U3V: {1}({2})", i, strModelName, strSerialNumber);
                    //insert into comboBox
                    comboBox_devList.Items.Add(str);
                }
            }

            if (comboBox_devList.Items.Count != 0)
            {
                //show the first item
                comboBox_devList.SelectedIndex = 0;
            }

            m_bDeviceReady = true;
            RefreshWindow();

            return;
        }

        //open device
        private void OpenDevice()
        {
            int nIndex = comboBox_devList.SelectedIndex;

            if ((-1 == nIndex) || (0 == m_stDevList.count))
            {
                ShowMsg("Please select a device first!", 0);
                return;
            }

            // The item's "[i]" prefix, not its position in the box, is the index into pDevInfo.
            string strItem = comboBox_devList.SelectedItem.ToString();
            nIndex = int.Parse(strItem.Substring(1, strItem.IndexOf(']') - 1));

            //open selected device
            UInt32 nErrorNum = m_currentDev.CreateDevice(ref m_stDevList.pDevInfo[nIndex]);
            if (0 != nErrorNum)
            {
                ShowMsg("Create device failed", nErrorNum);
            }
            else
            {
                nErrorNum = m_currentDev.OpenDevice();
                if (0 != nErrorNum)
                {
                    ShowMsg("Open device failed", nErrorNum);
                }
                //opened device
                else
                {
                    m_bDeviceOpened = true;

	                // Controls are enabled first, and then trigger mode, pixel format and
	                // parameters are read. The trigger and pixel-format reads fire change handlers
	                // that write the same values back to the opened camera.
	                RefreshWindow();
                    RefreshTriggerModeStatus();
                    GetPixelFormat();
                    GetParameter();
                }
            }
        }

        //close device
        private void CloseDevice()
        {
            // Grabbing is stopped first, so the grab thread has left its loop before the device is
            // closed.
            if(m_bStartGrabbing)
            {
                StopGrabbing();
            }

	        UInt32 nErrorNum = m_currentDev.CloseDevice();
            if (0 != nErrorNum)
            {
                ShowMsg("Close device failed", nErrorNum);
                // On close failure the flags stay set, which leaves Close enabled for another
                // attempt.
                return;
            }

            // A failed DeleteDevice is reported, but the flags are reset anyway.
            nErrorNum = m_currentDev.DeleteDevice();
            if (0 != nErrorNum)
            {
                ShowMsg("Delete device failed", nErrorNum);
            }

            m_bDeviceOpened = false;
            m_bStartGrabbing = false;
            RefreshWindow();
        }

        //start grabbing
        private void StartGrabbing()
        {
            // The thread is started before the camera's StartGrabbing. If the start fails, the
            // flag is cleared, so the loop ends once its current Grab returns.
            m_bThreadState = true;
            m_hGrabThread = new Thread(GrabThreadProcess);
            m_hGrabThread.IsBackground = true;
            m_hGrabThread.Start();

            UInt32 nErrorNum = m_currentDev.StartGrabbing();

            if (0 != nErrorNum)
            {
                m_bThreadState = false;
                ShowMsg("Start grabbing failed", nErrorNum);
            }
            else
            {
                m_bStartGrabbing = true;
                RefreshWindow();
            }
        }

        //stop grabbing
        private void StopGrabbing()
        {
            // The flag is cleared and the thread joined before the camera stops, so no Grab or
            // FreePayload call runs during or after StopGrabbing.
            m_bThreadState = false;
            m_hGrabThread.Join();

            UInt32 nErrorNum = m_currentDev.StopGrabbing();

            if (0 != nErrorNum)
            {
                ShowMsg("Stop grabbing failed", nErrorNum);
            }
            else
            {
                m_bStartGrabbing = false;
                RefreshWindow();
            }
        }

        /// <summary>
        /// Runs on the grab thread for every converted frame, but writes only when a save button
        /// left a pending type, then clears it. One click therefore saves one frame: the next one
        /// that converts. Files go to the process's current directory, named from size and frame
        /// ID. For example, a 1280x1024 frame with ID 57 saved as BMP becomes
        /// "Image_W1280_H1024_fID57.bmp".
        /// </summary>
        private UInt32 SaveImage(IntPtr imgData, UInt64 imgWidth, UInt64 imgHeight, UInt64 frameID, SciCam.SciCamPixelType imgType)
        {
            UInt32 nErrorNum = 0;
            string strFileName;
            mutex.WaitOne();
            if (ImageSaveType.Type_BMP == m_imageSaveType)
            {
                strFileName = string.Format("Image_W{0}_H{1}_fID{2}.bmp", imgWidth, imgHeight, frameID);
                nErrorNum = SciCam.PayloadSaveImage(strFileName, imgType, imgData, (Int64)imgWidth, (Int64)imgHeight);
                if (0 != nErrorNum)
                {
                    ShowMsg("Save bmp image failed", nErrorNum);
                }
            }
            else if (ImageSaveType.Type_JPG == m_imageSaveType)
            {
                strFileName = string.Format("Image_W{0}_H{1}_fID{2}.jpg", imgWidth, imgHeight, frameID);
                nErrorNum = SciCam.PayloadSaveImage(strFileName, imgType, imgData, (Int64)imgWidth, (Int64)imgHeight);
                if (0 != nErrorNum)
                {
                    ShowMsg("Save jpg image failed", nErrorNum);
                }
            }
            else if (ImageSaveType.Type_TIFF == m_imageSaveType)
            {
                strFileName = string.Format("Image_W{0}_H{1}_fID{2}.tiff", imgWidth, imgHeight, frameID);
                nErrorNum = SciCam.PayloadSaveImage(strFileName, imgType, imgData, (Int64)imgWidth, (Int64)imgHeight);
                if (0 != nErrorNum)
                {
                    ShowMsg("Save tiff image failed", nErrorNum);
                }
            }
            else if (ImageSaveType.Type_PNG == m_imageSaveType)
            {
                strFileName = string.Format("Image_W{0}_H{1}_fID{2}.png", imgWidth, imgHeight, frameID);
                nErrorNum = SciCam.PayloadSaveImage(strFileName, imgType, imgData, (Int64)imgWidth, (Int64)imgHeight);
                if (0 != nErrorNum)
                {
                    ShowMsg("Save png image failed", nErrorNum);
                }
            }
            m_imageSaveType = ImageSaveType.Type_NONE;
            mutex.ReleaseMutex();

            return 0;
        }

        /// <summary>
        /// Copies a Bitmap into a CogImage24PlanarColor pixel by pixel. LockBits with
        /// Format24bppRgb presents the data as 24-bit, stored per pixel as blue, green, red, which
        /// is why the bytes are read in that order.
        /// </summary>
        private Cognex.VisionPro.CogImage24PlanarColor ConvertBitmapToCogImage(Bitmap bitmap)
        {
            // 將Bitmap轉換為CogImage24PlanarColor
            Cognex.VisionPro.CogImage24PlanarColor cogImage = new Cognex.VisionPro.CogImage24PlanarColor(bitmap.Width, bitmap.Height);

            // 將Bitmap數據複製到CogImage
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            IntPtr ptr = bmpData.Scan0;

            int step = 3; // RGB三個通道
            int stride = bmpData.Stride; // 每行數據的字節長度

            var rgbValues = new byte[stride * bitmap.Height];
            Marshal.Copy(ptr, rgbValues, 0, rgbValues.Length);

            // Rows are padded to Stride, a multiple of 4 bytes. Width 1001 gives 3003 pixel bytes
            // and a stride of 3004, so 1 byte is skipped at the end of each row.
            int k = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    byte b = rgbValues[k++];
                    byte g = rgbValues[k++];
                    byte r = rgbValues[k++];

                    cogImage.SetPixel(x, y, r, g, b);
                }

                // 跳過填充位元
                k += stride - bitmap.Width * step;
            }

            // 解鎖Bitmap數據
            bitmap.UnlockBits(bmpData);

            return cogImage;
        }

        /// <summary>
        /// Height comes before width in this parameter list, and callers pass (nHeight, nWidth).
        /// Rows are taken as tightly packed: the row stride given to VisionPro is nWidth. The scaled
        /// copy is handed to the display on the display's own thread.
        /// </summary>
        private void VisionProDisplay(
         UInt32 nHeight,
         UInt32 nWidth,
         IntPtr pImageBuf,
         SciCam.SciCamPixelType enPixelType)
        {
            try
            {
                if (enPixelType == SciCam.SciCamPixelType.Mono8)
                {
                    //root
                    Cognex.VisionPro.CogImage8Root planar = new Cognex.VisionPro.CogImage8Root();
                    planar.Initialize((int)nWidth, (int)nHeight, pImageBuf, (int)nWidth, null);

                    Cognex.VisionPro.CogImage8Grey cogImage = new Cognex.VisionPro.CogImage8Grey();
                    cogImage.SetRoot(planar);

                    Cognex.VisionPro.ICogImage scaled = cogImage.ScaleImage((int)nWidth, (int)nHeight);
                    cogDisplayImage.BeginInvoke((MethodInvoker)(() => cogDisplayImage.Image = scaled));
                    GC.Collect();
                }
                else
                {
                    //root
                    Cognex.VisionPro.CogImage8Root planar_1 = new Cognex.VisionPro.CogImage8Root();
                    // This path expects three planes of nWidth*nHeight bytes each, placed back to
                    // back. For 640x480 they start at offsets 0, 307200 and 614400.
                    IntPtr pImage1 = new IntPtr(pImageBuf.ToInt64());
                    planar_1.Initialize((int)nWidth, (int)nHeight, pImage1, (int)nWidth, null);
                    Cognex.VisionPro.CogImage8Root planar_2 = new Cognex.VisionPro.CogImage8Root();
                    IntPtr pImage2 = new IntPtr(pImageBuf.ToInt64() + nWidth * nHeight);
                    planar_2.Initialize((int)nWidth, (int)nHeight, pImage2, (int)nWidth, null);
                    Cognex.VisionPro.CogImage8Root planar_3 = new Cognex.VisionPro.CogImage8Root();
                    IntPtr pImage3 = new IntPtr(pImageBuf.ToInt64() + nWidth * nHeight * 2);
                    planar_3.Initialize((int)nWidth, (int)nHeight, pImage3, (int)nWidth, null);
                    // Roots are passed in plane order: red, from each pixel's first byte, goes
                    // first.
                    Cognex.VisionPro.CogImage24PlanarColor cogImage = new Cognex.VisionPro.CogImage24PlanarColor();
                    //3channel
                    cogImage.SetRoots(planar_1, planar_2, planar_3);

                    Cognex.VisionPro.ICogImage scaled = cogImage.ScaleImage((int)nWidth, (int)nHeight);
                    cogDisplayImage.BeginInvoke((MethodInvoker)(() => cogDisplayImage.Image = scaled));
                    GC.Collect();
                }
            }
            catch(Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }

        }

        //convert image
        private int GetConvertedInfo(IntPtr payload)
        {
            // Returns -1 for a null payload, an unreadable attribute, an incomplete frame, a
            // non-image payload, a failed image fetch or an exception while converting,
            // displaying or saving. Otherwise it returns 0, including when the conversion itself
            // fails.
            if (IntPtr.Zero == payload)
            {
                return -1;
            }

            SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE attr = new SciCam.SCI_CAM_PAYLOAD_ATTRIBUTE();
            UInt32 nRet = SciCam.PayloadGetAttribute(payload, ref attr);
            if(0 != nRet)
            {
                return -1;
            }

            bool bComplete = attr.isComplete;
            SciCam.SciCamPayloadMode emPayloadMode = attr.payloadMode;
            SciCam.SciCamPixelType emPixelType = attr.imgAttr.pixelType;
            UInt64 nWidth = attr.imgAttr.width;
            UInt64 nHeight = attr.imgAttr.height;
            UInt64 nFrameID = attr.frameID;
            if ((!bComplete) || (SciCam.SciCamPayloadMode.SciCam_PayloadMode_2D != emPayloadMode))
            {
                return -1;   //有效判断
            }

            IntPtr pImageBuf = IntPtr.Zero;
            nRet = SciCam.PayloadGetImage(payload, ref pImageBuf);
            if (0 != nRet)
            {
                return -1;
            }

            // The pixel types listed below take the 8-bit mono path. Every other type, including
            // any not listed, goes to the RGB path, so a new mono format has to be added to this
            // list.
            Int64  size = 0;

            // monochromatic formats are converted to 8 bit gray
            if (((emPixelType == SciCam.SciCamPixelType.Mono1p) ||
                (emPixelType == SciCam.SciCamPixelType.Mono2p) ||
                (emPixelType == SciCam.SciCamPixelType.Mono4p) ||
                (emPixelType == SciCam.SciCamPixelType.Mono8s) ||
                (emPixelType == SciCam.SciCamPixelType.Mono8) ||
                (emPixelType == SciCam.SciCamPixelType.Mono10) ||
                (emPixelType == SciCam.SciCamPixelType.Mono10p) ||
                (emPixelType == SciCam.SciCamPixelType.Mono12) ||
                (emPixelType == SciCam.SciCamPixelType.Mono12p) ||
                (emPixelType == SciCam.SciCamPixelType.Mono14) ||
                (emPixelType == SciCam.SciCamPixelType.Mono16) ||
                (emPixelType == SciCam.SciCamPixelType.Mono10Packed) ||
                (emPixelType == SciCam.SciCamPixelType.Mono12Packed)) || (emPixelType == SciCam.SciCamPixelType.Mono14p))
            
            {
                //20170602 just get size
                nRet = SciCam.PayloadConvertImage(ref attr.imgAttr, pImageBuf,
                       SciCam.SciCamPixelType.Mono8, IntPtr.Zero, ref size, true);
                // The first PayloadConvertImage call, with a null destination, only reports the
                // size needed; the second converts into a buffer of that size. At one byte per
                // pixel, a 1280x1024 frame needs 1,310,720 bytes.
                if (0 == nRet)
                {
                    // Freed in finally, after both display and save have used it, so nothing may
                    // keep dstBuf past this method.
                    IntPtr dstBuf = Marshal.AllocHGlobal((int)size);
                    try
                    {
                        //Format conversion
                        nRet = SciCam.PayloadConvertImage(ref attr.imgAttr, pImageBuf,
                                                      SciCam.SciCamPixelType.Mono8, dstBuf, ref size, true);
                        if (0 == nRet)
                        {
                            byte[] buffer = new byte[size];
                            Marshal.Copy(dstBuf, buffer, 0, (int)size);
                            //display
                            //Handle the picture to be displayed in the picture box
                            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap((int)nWidth, (int)nHeight, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                            System.Drawing.Imaging.BitmapData bmpData =
                            bitmap.LockBits(new System.Drawing.Rectangle(0, 0, (int)nWidth, (int)nHeight), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                                                                                                                                        //source, destination, pointer and length of the mixture
                            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, bmpData.Scan0, (int)size);
                            bitmap.UnlockBits(bmpData);

                            System.Drawing.Imaging.ColorPalette palette = bitmap.Palette;                                                                     //Grayscale.
                            for (int i = 0; i < 256; i++)                                                                                               //for new created 256 pallette ，index in 0a--ff
                            {
                                palette.Entries[i] = Color.FromArgb(i, i, i);
                            }
                            bitmap.Palette = palette;
                            bitmap.Dispose();

                            VisionProDisplay((uint)nHeight, (uint)nWidth, dstBuf, SciCam.SciCamPixelType.Mono8);
                            SaveImage(dstBuf, nWidth, nHeight, nFrameID, SciCam.SciCamPixelType.Mono8);
                        }
                    }
                    catch(Exception e)
                    {
                        return -1;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(dstBuf);
                    }
                }
            }

            // all other formats are converted to rgb8 pack
            else
            {
                //20170602 just get size
                nRet = SciCam.PayloadConvertImage(ref attr.imgAttr, pImageBuf,
                       SciCam.SciCamPixelType.RGB8, IntPtr.Zero, ref size, true);
                // Same two-call pattern for packed RGB at three bytes per pixel, where a 1280x1024
                // frame needs 3,932,160 bytes.
                if (0 == nRet)
                {
                    IntPtr dstBuf = Marshal.AllocHGlobal((int)size);
                    try
                    {
                        //Format conversion
                        nRet = SciCam.PayloadConvertImage(ref attr.imgAttr, pImageBuf,
                                                      SciCam.SciCamPixelType.RGB8, dstBuf, ref size, true);
                        if (0 == nRet)
                        {
                            IntPtr pPlanarBuf = IntPtr.Zero;
                            byte[] bData = new byte[nWidth * nHeight * 3];
                            unsafe  //The function of this block is to convert from pack format to PLANAR format that is suitable for VisionPro display
                            {
                                byte* pRgbBuf = (byte*)dstBuf;
                                // Rows of the planar copy are nWidth bytes long, as VisionProDisplay
                                // reads them.
                                for (int i = 0; i < (int)nHeight; i++)
                                {
                                    for (int j = 0; j < (int)nWidth; j++)
                                    {
                                        // Bytes 0, 1 and 2 of each packed pixel go to planes 1, 2
                                        // and 3, each nWidth*nHeight bytes long.
                                        bData[i * (int)nWidth + j] = pRgbBuf[i * (int)nWidth * 3 + j * 3];
                                        bData[(int)nWidth * (int)nHeight + i * (int)nWidth + j] = pRgbBuf[i * (int)nWidth * 3 + j * 3 + 1];
                                        bData[(int)nWidth * (int)nHeight * 2 + i * (int)nWidth + j] = pRgbBuf[i * (int)nWidth * 3 + j * 3 + 2];
                                    }
                                }
                                //copy data 
                                pPlanarBuf = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(bData, 0);
                            }

                            //display
                            VisionProDisplay((uint)nHeight, (uint)nWidth, pPlanarBuf, SciCam.SciCamPixelType.RGB8);
                            // Saving uses the packed buffer, not the planar copy, and labels it
                            // RGB8 to match.
                            SaveImage(dstBuf, nWidth, nHeight, nFrameID, SciCam.SciCamPixelType.RGB8);
                        }

                    }
                    catch (Exception e)
                    {
                        return -1;
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(dstBuf);
                    }
                }
            }
            return 0;
        }

        //grab thread process
        private void GrabThreadProcess()
        {
            UInt32 nErrorNum = 0;
            IntPtr payload = IntPtr.Zero;

            // Each pass grabs one payload, converts, displays and maybe saves it, then releases it
            // with FreePayload. The flag is checked only between frames.
            while (m_bThreadState)
            {
                nErrorNum = m_currentDev.Grab(ref payload);
                if (0 == nErrorNum)
                {
                    GetConvertedInfo(payload);
                    nErrorNum = m_currentDev.FreePayload(payload);
                }
            }
            return;
        }
        #endregion


        #region UI event handler
        private void button_search_Click(object sender, EventArgs e)
        {
            button_search.Enabled = false;
            DiscoveryDevices();
            button_search.Enabled = true;
        }

        private void button_open_Click(object sender, EventArgs e)
        {
            OpenDevice();
        }

        private void button_close_Click(object sender, EventArgs e)
        {
            CloseDevice();
        }

        /// <summary>
        /// CheckedChanged fires on clearing as well as on setting, and this handler does not look
        /// at Checked, so it writes TriggerMode Off on every change of this button. Clearing the
        /// software-trigger box also disables Execute.
        /// </summary>
        private void radioButton_continusMode_CheckedChanged(object sender, EventArgs e)
        {
            checkBox_softwareTrigger.Checked = false;             //no must
            UInt32 nErrorNum = m_currentDev.SetEnumValueByString("TriggerMode", "Off");
            if (0 != nErrorNum)
            {
                ShowMsg("Set trigger mode off failed", nErrorNum);
            }
        }

        /// <summary>
        /// Also runs on both setting and clearing. Checking the software-trigger box runs that
        /// box's handler, which selects TriggerSource Software.
        /// </summary>
        private void radioButton_triggerMode_CheckedChanged(object sender, EventArgs e)
        {
            checkBox_softwareTrigger.Checked = true;              //no must
            UInt32 nErrorNum = m_currentDev.SetEnumValueByString("TriggerMode", "On");
            if(0 != nErrorNum)
            {
                ShowMsg("Set trigger mode on failed", nErrorNum);
            }
        }

        private void button_startGrabbing_Click(object sender, EventArgs e)
        {
            StartGrabbing();
        }

        private void button_stopGrabbing_Click(object sender, EventArgs e)
        {
            StopGrabbing();
        }

        private void checkBox_softwareTrigger_CheckedChanged(object sender, EventArgs e)
        {
            // Only checking writes to the camera; unchecking leaves TriggerSource as it is. If the
            // write fails, the box is cleared again, which re-enters this handler with Checked
            // false.
            bool bCheck = checkBox_softwareTrigger.Checked;
            if(bCheck)
            {
                UInt32 nErrorNum = m_currentDev.SetEnumValueByString("TriggerSource", "Software");
                if(0 != nErrorNum)
                {
                    ShowMsg("Set TriggerSource: Software failed", nErrorNum);
                    checkBox_softwareTrigger.Checked = false;
                }
            }
            RefreshWindow();
        }

        private void button_execute_Click(object sender, EventArgs e)
        {
            // TriggerSoftware is a command node; each execution issues one software trigger, and
            // the grab thread handles the resulting frame like any other.
            UInt32 nErrorNum = m_currentDev.SetCommandValue("TriggerSoftware");
            if (0 != nErrorNum)
            {
                ShowMsg("Excuse TriggerSoftware failed", nErrorNum);
            }
        }

        private void button_saveBMP_Click(object sender, EventArgs e)
        {
            // Only records the request; the grab thread writes the file on the next converted
            // frame.
            mutex.WaitOne();
            m_imageSaveType = ImageSaveType.Type_BMP;
            mutex.ReleaseMutex();
        }

        private void button_saveJPG_Click(object sender, EventArgs e)
        {
            mutex.WaitOne();
            m_imageSaveType = ImageSaveType.Type_JPG;
            mutex.ReleaseMutex();
        }

        private void button_saveTIFF_Click(object sender, EventArgs e)
        {
            mutex.WaitOne();
            m_imageSaveType = ImageSaveType.Type_TIFF;
            mutex.ReleaseMutex();
        }

        private void button_savePNG_Click(object sender, EventArgs e)
        {
            mutex.WaitOne();
            m_imageSaveType = ImageSaveType.Type_PNG;
            mutex.ReleaseMutex();
        }

        private void button_getParameter_Click(object sender, EventArgs e)
        {
            GetParameter();
        }

        private void button_setParameter_Click(object sender, EventArgs e)
        {
            SetParameter();
        }

        private void comboBox_pixelFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Also fires while GetPixelFormat fills the list, writing the value just read back to
            // the camera.
            SetPixelFormat();
        }
        #endregion

    }
}
