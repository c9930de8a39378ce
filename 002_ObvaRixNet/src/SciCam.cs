/*
 * Wraps a native camera SDK for .NET through P/Invoke by mirroring its return codes, enums and C
 * structs so they marshal byte for byte, then forwarding each call to an extern in NativeMethods.
 * Static members cover work that needs no device handle: discovering devices, reading the
 * transport-specific details out of a discovered entry, changing a GigE address, and decoding
 * payloads into bitmaps, contours or 3D data. Each SciCam instance owns one native device handle
 * in m_hDev, which CreateDevice fills and DeleteDevice clears, and its instance methods pass that
 * handle on unchanged. Payload handles from Grab feed the static Payload methods, and buffers
 * returned by the ManualFree helpers are released with FreeData.
 */
using System;
using System.Runtime.InteropServices;


namespace ObvaRix.Net
{
    /// <summary>
    /// One instance per camera. The wrapper keeps no state beyond m_hDev and checks none, so a call
    /// made before CreateDevice or after DeleteDevice reaches the SDK with IntPtr.Zero, and what
    /// happens then is up to the native side. The class is not disposable, so the native handle
    /// lives until DeleteDevice is called explicitly.
    /// </summary>
    public class SciCam
    {
        const string dllPath = "SciCamSDK.dll";
        /// <summary>
        /// Native handle shared by every instance method. CreateDevice writes it through ref,
        /// DeleteDevice resets it to IntPtr.Zero whatever the native result, and no other method
        /// changes it.
        /// </summary>
        IntPtr m_hDev = IntPtr.Zero; //< 相机句柄

        /* SDK 操作返回码 */
        public const uint OBVARIX_OK = 0x000000;
        /// <summary>
        /// The codes are decimal, not hex. The names group them in tens inside the 1001000xx block:
        /// node errors start at 100100040, image errors at 100100050, chunk errors at 100100060 and
        /// memory errors at 100100070.
        /// </summary>
        public const uint SCI_ERR_CAMERA_INCORRECT_INIT_OBJECT = 100100001;
        public const uint SCI_ERR_CAMERA_PARAM_INVALID = 100100002;
        public const uint SCI_ERR_CAMERA_SDK_VERSION_MISMATCH = 100100003;
        public const uint SCI_ERR_CAMERA_UNKNOW = 100100004;
        /// <summary>
        /// Declaration order does not follow the values here: 100100006 is declared before
        /// 100100005, so look codes up by value, not by position.
        /// </summary>
        public const uint SCI_ERR_CAMERA_FUNCTION_CONFLICT = 100100006;
        public const uint SCI_ERR_CAMERA_ENUM_DEVICES_FAILED = 100100005;
        public const uint SCI_ERR_CAMERA_MODIFY_IP_ADDRESS_FAILED = 100100007;
        public const uint SCI_ERR_CAMERA_SET_PERSISTENT_IP_FAILED = 100100008;
        public const uint SCI_ERR_CAMERA_CREATE_FAILED = 100100009;
        public const uint SCI_ERR_CAMERA_EXCEPTION = 100100010;
        public const uint SCI_ERR_CAMERA_NOT_FOUND = 100100011;
        public const uint SCI_ERR_CAMERA_OFFLINE = 100100012;
        public const uint SCI_ERR_CAMERA_OPEN_FAILED = 100100013;
        public const uint SCI_ERR_CAMERA_NOT_MISMATCHACQ = 100100014;
        public const uint SCI_ERR_CAMERA_NOT_SUPPORT = 100100015;
        public const uint SCI_ERR_CAMERA_NOT_OPEN = 100100016;
        public const uint SCI_ERR_CAMERA_ALLREADY_OPEN = 100100017;
        public const uint SCI_ERR_CAMERA_OCCUPANCY = 100100018;
        public const uint SCI_ERR_CAMERA_ROMOVED = 100100019;
        public const uint SCI_ERR_CAMERA_START_GRAB_FAILED = 100100020;
        public const uint SCI_ERR_CAMERA_NOT_GRABBING = 100100021;
        public const uint SCI_ERR_CAMERA_ALREADY_GRABBING = 100100022;
        public const uint SCI_ERR_CAMERA_GRAB_FAILED = 100100023;
        public const uint SCI_ERR_CAMERA_GRAB_TIMEOUT = 100100024;
        public const uint SCI_ERR_CAMERA_TRIGGER_WAIT_FAILED = 100100025;
        public const uint SCI_ERR_CAMERA_SOFTWARE_TRIGGER_FAILED = 100100026;
        public const uint SCI_ERR_CAMERA_GRAB_EXCEPTION = 100100027;
        public const uint SCI_ERR_CAMERA_GRAB_INTERRUPTED = 100100028;
        public const uint SCI_ERR_CAMERA_GRAB_INSUFFICIENT_BUFFER = 100100029;
        public const uint SCI_ERR_CAMERA_SET_VALUE_FAILED = 100100030;
        public const uint SCI_ERR_CAMERA_GET_VALUE_FAILED = 100100031;
        public const uint SCI_ERR_CAMERA_SEND_CMD_FAILED = 100100032;
        public const uint SCI_ERR_CAMERA_WRONG_ACK = 100100033;
        public const uint SCI_ERR_CAMERA_FILE_OPEN_FAILED = 100100034;
        public const uint SCI_ERR_CAMERA_NODE_XML_TYPE = 100100040;
        public const uint SCI_ERR_CAMERA_NODE_NAME_INVALID = 100100041;
        public const uint SCI_ERR_CAMERA_NODE_READ_FORBIDDEN = 100100042;
        public const uint SCI_ERR_CAMERA_NODE_WRITE_FORBIDDEN = 100100043;
        public const uint SCI_ERR_CAMERA_NODE_TYPE_INVALID = 100100044;
        public const uint SCI_ERR_CAMERA_NODE_TYPE_UNMATCH = 100100045;
        public const uint SCI_ERR_CAMERA_NODE_VALUE = 100100046;
        public const uint SCI_ERR_CAMERA_NODE_MAP_INVALID = 100100047;
        public const uint SCI_ERR_CAMERA_NODE_GET_ROOT_NODE_FAILED = 100100048;
        public const uint SCI_ERR_CAMERA_NODE_TRAVERSE = 100100049;
        public const uint SCI_ERR_CAMERA_IMAGE_INVALID = 100100050;
        public const uint SCI_ERR_CAMERA_IMAGE_CREATE_FAILED = 100100051;
        public const uint SCI_ERR_CAMERA_IMAGE_TYPE_NOT_SUPPORT = 100100052;
        public const uint SCI_ERR_CAMERA_IMAGE_NOT_COMPLETE = 100100053;
        public const uint SCI_ERR_CAMERA_IMAGE_DATACONVERT_FAILED = 100100054;
        public const uint SCI_ERR_CAMERA_IMAGE_FORMAT = 100100055;
        public const uint SCI_ERR_CAMERA_IMAGE_GET_PROPERTY = 100100056;
        public const uint SCI_ERR_CAMERA_IMAGE_OUT_OF_BOUNDS = 100100057;
        public const uint SCI_ERR_CAMERA_CHUNKDATA_EMPTY = 100100060;
        public const uint SCI_ERR_CAMERA_CHUNKDATA_LENGTH = 100100061;
        public const uint SCI_ERR_CAMERA_CHUNKDATA_PARSING_EXCEPTION = 100100062;
        public const uint SCI_ERR_CAMERA_MEMORY_ALLOCATION_FAILED = 100100070;
        public const uint SCI_ERR_CAMERA_APPEND_BUFFER_FAILED = 100100071;
        public const uint SCI_ERR_CAMERA_SYSTEM_RESOURCE_EXHAUSTED = 100100072;
        public const uint SCI_ERR_CAMERA_INSUFFICIENT_MEMORY_LENGTH = 100100073;
        /// <summary>
        /// Codes from 100120001 on form a second block, named after transport-layer objects such as
        /// ports, data streams, node maps and buffers, apart from the camera-level codes above.
        /// </summary>
        public const uint SCI_ERR_CAMERA_GET_CTI_OBJECT_NULL = 100120001;
        public const uint SCI_ERR_CAMERA_GET_ANY_PORT_FAILED = 100120002;
        public const uint SCI_ERR_CAMERA_GET_IF_PORT_FAILED = 100120003;
        public const uint SCI_ERR_CAMERA_GET_DEVICE_PORT_FAILED = 100120004;
        public const uint SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_PORT_FAILED = 100120005;
        public const uint SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_FAILED = 100120006;
        public const uint SCI_ERR_CAMERA_GET_DEVICE_DATA_STREAM_COUNT_ZERO = 100120007;
        public const uint SCI_ERR_CAMERA_GET_DATA_STREAM_ID_FAILED = 100120008;
        public const uint SCI_ERR_CAMERA_OPEN_DATA_STREAM_FAILED = 100120009;
        public const uint SCI_ERR_CAMERA_NODEMAP_NULL = 100120010;
        public const uint SCI_ERR_CAMERA_PAYLOAD_SIZE_INVALID = 100120011;
        public const uint SCI_ERR_CAMERA_REGISTER_IMAGE_EVENT_FAILED = 100120012;
        public const uint SCI_ERR_CAMERA_CTI = 100120013;
        public const uint SCI_ERR_CAMERA_DS = 100120014;
        public const uint SCI_ERR_CAMERA_GEN_TL_EVENT = 100120015;
        public const uint SCI_ERR_CAMERA_BUF = 100120016;

        /* 设备传输层类型 */
        public enum SciCamTLType : int
        {
            /// <summary>
            /// Each named transport is a single bit, from 0x1 up to 0x100. DiscoveryDevices takes
            /// these values as a plain uint, so callers cast. The Get*Info helpers test tlType for
            /// equality, so an entry has to carry exactly the one bit they look for.
            /// </summary>
            SciCam_TLType_Unknown = 0x00000000,   //< 未知
            SciCam_TLType_Gige = 0x00000001,   //< GigE Vision
            SciCam_TLType_Usb3 = 0x00000002,   //< USB3 Vision
            SciCam_TLType_CL = 0x00000004,   //< Camera Link
            SciCam_TLType_CXP = 0x00000008,   //< CoaXPress
            SciCam_TLType_IIDC = 0x00000010,   //< IIDC
            SciCam_TLType_UVC = 0x00000020,   //< UVC
            SciCam_TLType_CLHS = 0x00000040,   //< CLHS
            SciCam_TLType_Ethernet = 0x00000080,   //< Ethernet
            SciCam_TLType_PCI = 0x00000100,   //< PCIe
            /// <summary>
            /// 0x1FF is the sum of the nine single bits above: 1 + 2 + 4 + 8 + 0x10 + 0x20 + 0x40 +
            /// 0x80 + 0x100 = 511 = 0x1FF.
            /// </summary>
            SciCam_TLType_All = 0x000001FF,   //< every transport type above
            /// <summary>
            /// 0x8000 is bit 15, outside the 0x1FF of SciCam_TLType_All, so All does not include
            /// it. GetClInfo compares against the plain CL bit only, so an entry tagged with this
            /// value is refused there.
            /// </summary>
            SciCam_TLType_CL_CAM_ONLY = 0x00008000,   //< Camera Link相机（不枚举采集卡）
        }

        /* 设备类型 */
        public enum SciCamDeviceType : int
        {
            /// <summary>
            /// Unlike SciCamTLType these are not bit flags; they are compared as whole numbers, and
            /// the value 1 is not used.
            /// </summary>
            SciCam_DeviceType_Unknown = 0x00000000, //< 未知
            SciCam_DeviceType_2D = 0x00000002,   //< 普通2D相机
            SciCam_DeviceType_3DLP = 0x00000003,   //< 激光轮廓3D相机
            SciCam_DeviceType_3DSL = 0x00000004,   //< 结构光3D相机
        }

        //Gige
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_DEVICE_GIGE_INFO
        {
            /// <summary>
            /// CharSet.Ansi on the struct makes each C# char marshal as a single byte, which the
            /// 480-byte size worked out in SciDeviceInfoUnion depends on. Read status as a small
            /// number, not as a printable character.
            /// </summary>
            public char status;					//设备当前状态 0-离线 1-在线 2-独占 3节点错误 4重连中
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String name;             //设备名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String manufactureName;  //厂商名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String modelName;		//网络相机型号名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public String version;			//设备版本
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String userDefineName;	//设备自定义名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String serialNumber;		//序列号
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] mac;              //mac地址
            /// <summary>
            /// ip, mask and gateway come back as raw 32-bit values in the same uint form that
            /// Gige_ModifyCamIp takes, so a value read here can be passed back unchanged.
            /// </summary>
            public uint ip;					//设备地址
            public uint mask;				//子网掩码
            public uint gateway;			//网关
            public uint adapterIp;			//本地网卡IP
            public uint adapterMask;		//本地网卡掩码
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String adapterName;		//本地网卡名称
        };

        //USB3Vision
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_DEVICE_USB3_INFO
        {
            public char status;					//设备当前状态 0-离线 1-在线 2-独占 3节点错误 4重连中
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String name;         //设备名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String manufactureName;  //厂商名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String modelName;		//设备型号名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String version;			//设备版本
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String userDefineName;	//设备自定义名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String serialNumber;		//序列号
            /// <summary>
            /// The GUID arrives as text in a fixed 64-byte field, so compare it as a string, not as
            /// a System.Guid.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String guid;				//相机设备GUID
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String U3VVersion;		//USB3 Versiion
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String GenCPVersion;     //GenCP Version
        }
        //CL
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_DEVICE_CL_INFO
        {
            /// <summary>
            /// A Camera Link entry describes two things, the card in the card* fields and the
            /// camera behind it in the camera* fields, each with its own status. Per the field
            /// comments the scale also differs from GigE and USB3: here 2 means online, while there
            /// it is 1.
            /// </summary>
            public char cardStatus;            //采集卡状态 0-未知 1-离线 2-在线
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardName;           //采集卡名索引
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardManufacture;    //采集卡厂商
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardModel;          //采集卡型号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardVersion;        //采集卡版本
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardUserDefineName; //采集卡自定义名称
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cardSerialNumber;   //采集卡序列号

            public char cameraStatus;             //相机状态 0-未知 1-离线 2-在线
            public char cameraType;				//相机类型 0-未知 1-默认标准
            public uint cameraBaud;               //相机建立串口通讯的波特率
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraManufacture;      //相机厂商
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraFamily;           //相机系列
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraModel;            //相机型号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraVersion;          //相机版本
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraSerialNumber;     //相机序列号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public String cameraSerialPort;       //相机通讯串口号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String cameraProtocol;         //相机连接协议类型，英文分号分隔（描述内容用来生成下拉菜单）
        }

        //CoaXPress
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_DEVICE_CXP_INFO
        {
            /// <summary>
            /// At 2048 bytes this struct is as large as the whole union. GetCxpInfo therefore
            /// copies every byte of it, and ByteToStruct's size check passes with nothing to spare.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            public byte[] extend;				//扩展
        };

        /// <summary>
        /// The marshalled size is 4 + 4 + 256 + 2048 = 2312 bytes: two int enums, the reserved
        /// block, then the union. SCI_DEVICE_INFO_LIST holds 256 of these inline, and CreateDevice
        /// takes one of them by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_DEVICE_INFO
        {
            public SciCamTLType tlType; //传输类型
            public SciCamDeviceType devType; //设备类型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] reserve;

            /// <summary>
            /// Which arm of info is meaningful depends on tlType. Use GetGigeInfo, GetUsb3Info,
            /// GetClInfo or GetCxpInfo, which check it, rather than reading the arms directly.
            /// </summary>
            public SciDeviceInfoUnion info;

            /// <summary>
            /// Every arm views the same native bytes: cxpInfo is the one marshalled field, since
            /// Mono refuses overlapping array fields, and the other arms are properties over it.
            /// Only the arm that matches tlType holds meaningful data.
            /// </summary>
            [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)]
            public struct SciDeviceInfoUnion
            {
                /// <summary>
                /// 480 is the marshalled size of SCI_DEVICE_GIGE_INFO: 1 status byte, then 64 + 32
                /// + 32 + 32 + 16 + 16 + 6 bytes make 199, padding to 200 for the uints, then 5 × 4
                /// = 220, then 260 more make 480. It returns the union's bytes, the first 480 of
                /// which ByteToStruct reads.
                /// </summary>
                public byte[] gigeInfo { get { return cxpInfo; } }

                /// <summary>
                /// 577 is the marshalled size of SCI_DEVICE_USB3_INFO: 1 status byte plus 9 strings
                /// of 64 bytes each. It has no uint field, so there is no padding. It returns the
                /// union's bytes, as gigeInfo does.
                /// </summary>
                public byte[] usb3Info { get { return cxpInfo; } }

                /// <summary>
                /// 1032 is the marshalled size of SCI_DEVICE_CL_INFO: 1 + 6 × 64 = 385, two status
                /// bytes make 387, padding to 388, the uint baud makes 392, then 6 × 64 + 256 make
                /// 1032. It returns the union's bytes, as gigeInfo does.
                /// </summary>
                public byte[] clInfo { get { return cxpInfo; } }

                /// <summary>
                /// This is the union's only marshalled field, so its 2048 bytes are also the
                /// union's whole size, and every arm's property returns this same array. On an
                /// instance made with new rather than filled by marshalling it is null, and
                /// ByteToStruct then throws when it reads bytes.Length.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
                [FieldOffset(0)]
                public byte[] cxpInfo;
            }
        }
        /// <summary>
        /// The count field (4 bytes) plus 256 × 2312 bytes of entries gives 591,876 bytes, which
        /// DiscoveryDevices allocates and copies back on every call. pDevInfo always has 256
        /// elements after marshalling, so iterate up to count rather than pDevInfo.Length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_DEVICE_INFO_LIST
        {
            public uint count;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public SCI_DEVICE_INFO[] pDevInfo;
        }
        // 节点类型
        public enum SciCamNodeType : int
        {
            /// <summary>
            /// GetNodeType reports one of these values. Pick the Get/Set pair that matches it, for
            /// example GetIntValue for Int or GetEnumValue for Enum; SetCommandValue is the one
            /// call that passes no value.
            /// </summary>
            SciCam_NodeType_Unknown = 0,    //< 未知
            SciCam_NodeType_Bool = 1,    //< 布尔
            SciCam_NodeType_Int = 2,    //< 整型值节点
            SciCam_NodeType_Float = 3,    //< 浮点值节点
            SciCam_NodeType_Enum = 4,    //< 枚举值节点
            SciCam_NodeType_Cmd = 5,    //< 命令值节点
            SciCam_NodeType_String = 6,    //< 字符串值节点
            SciCam_NodeType_Category = 7,    //< 节点目录 (暂时不用)
            SciCam_NodeType_Register = 8,    //< 节点寄存器（暂时不用）
        }

        // 节点属性
        public enum SciCamNodeNameSpace : int
        {
            SciCam_NodeNameSpace_Custom = 0,    //< 自定义属性(暂时不用)
            SciCam_NodeNameSpace_Standard = 1,    //< 标准属性
            SciCam_NodeNameSpace_Unknown = 2,    //< 未知属性
        }

        // 节点的可视化程度 
        public enum SciCamNodeVisibility : int
        {
            /// <summary>
            /// Values rise from Beginner (0) to Guru (2), with Invisible at 3 and Unknown set apart
            /// at 99. A range test such as visibility &lt;= Guru therefore also excludes Invisible
            /// and Unknown.
            /// </summary>
            SciCam_NodeVisibility_Beginner = 0, //< 初级
            SciCam_NodeVisibility_Expert = 1, //< 标准
            SciCam_NodeVisibility_Guru = 2, //< 高级
            SciCam_NodeVisibility_Invisible = 3, //< 不可视
            SciCam_NodeVisibility_Unknown = 99,   //< 未知
        }

        // 节点的操作模式
        public enum SciCamNodeAccessMode : int
        {
            /// <summary>
            /// These are distinct states, not bits: RO | WO is 3 | 2 = 3, not RW's 4. So test
            /// readability with accessMode == RO || accessMode == RW.
            /// </summary>
            SciCam_NodeAccessMode_NI = 0,    //< 不可实现（该节点不完全或无法完全实现）
            SciCam_NodeAccessMode_NA = 1,    //< 不可用（当前节点目前不可用）
            SciCam_NodeAccessMode_WO = 2,    //< 只写
            SciCam_NodeAccessMode_RO = 3,    //< 只读
            SciCam_NodeAccessMode_RW = 4,    //< 读写
            SciCam_NodeAccessMode_Unknown = 5,    //< 未知
            SciCam_NodeAccessMode_CycleDetect = 6,    //< 循环检测错误
        }

        //整型值结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_NODE_VAL_INT
        {
            /// <summary>
            /// GetIntValue fills all four fields in one call, so the current value, both limits and
            /// the step a setter has to respect are read together. The struct is 32 bytes with no
            /// padding.
            /// </summary>
            public Int64 nVal;                           //< 值
            public Int64 nMax;                           //< 最大值
            public Int64 nMin;                           //< 最小值
            public Int64 nInc;                           //< 最小阶跃值
        };

        //浮点型值结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_NODE_VAL_FLOAT
        {
            /// <summary>
            /// Same shape as SCI_NODE_VAL_INT, using doubles, and also 32 bytes.
            /// </summary>
            public Double dVal;                           //< 值
            public Double dMax;                           //< 最大值
            public Double dMin;                           //< 最小值
            public Double dInc;                           //< 最小阶跃值
        };

        //字符串型值结构体
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_NODE_VAL_STRING
        {
            /// <summary>
            /// A fixed 1024-byte inline buffer. GetStringValue fills it in place through ref, so a
            /// default-constructed struct can be passed in.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public String val;			                //< 值(字符串方式)
        };

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_NODE_VAL_ENUM_ITEM
        {
            /// <summary>
            /// The marshalled size is 8 + 256 = 264 bytes. The 64-item array in SCI_NODE_VAL_ENUM
            /// therefore takes 16,896 bytes, and the whole struct is 8 + 4 + 4 padding + 16,896 =
            /// 16,912 bytes.
            /// </summary>
            public Int64 val;			                //< 枚举条目值
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String desc;                      //< 枚举条目描述
        };

        //枚举型结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_NODE_VAL_ENUM
        {
            /// <summary>
            /// nVal is in the same numeric form as items[i].val, which is what SetEnumValue takes.
            /// SetEnumValueByString takes text instead.
            /// </summary>
            public Int64 nVal;							    //< 值
            /// <summary>
            /// items always marshals as 64 elements whatever this says. itemCount is the number of
            /// options, so read items[0] through items[itemCount - 1].
            /// </summary>
            public uint itemCount;                       //< 条目可选项个数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public SCI_NODE_VAL_ENUM_ITEM[] items;       //< 条目可选项列表
        };

        // 操作相机XML节点的类型
        public enum SciCamDeviceXmlType : int
        {
            /// <summary>
            /// Picks which node map the *Ex methods address. The methods without Ex take no such
            /// argument.
            /// </summary>
            SciCam_DeviceXml_Camera = 0, 	//< 相机XML
            SciCam_DeviceXml_Card = 1,			//< 采集卡XML
            SciCam_DeviceXml_TL = 2,				//< TL XML
            SciCam_DeviceXml_IF = 3,				//< IF XML
            SciCam_DeviceXml_DS = 4,             //< DS XML
        }

        // 取流策略
        public enum SciCamGrabStrategy : int
        {
            SciCam_GrabStrategy_OneByOne = 0,	//< 逐帧获取
            SciCam_GrabStrategy_Latest = 1, 	//< 异步获取最新一帧，只获取一次，多次调用获取的是同一帧
            SciCam_GrabStrategy_Upcoming = 2,	//< 获取最舍近一次触发获取一帧
        }

        //节点节结构体
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_CAM_NODE
        {
            /// <summary>
            /// The marshalled size is four int enums (16) + level (4) + 256 + 256 = 532 bytes.
            /// GetNodes and GetNodesEx step through their native buffer in strides of this size.
            /// </summary>
            public SciCamNodeType type;                   //< 类型
            public SciCamNodeNameSpace nameSpace;            //< 所属名字空间
            public SciCamNodeVisibility visibility;           //< 可视化程度
            public SciCamNodeAccessMode accessMode;           //< 访问模式
            public int level;				            //< 在xml中的层级(层级可用于用于"树型遍历")
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String name;			                //< 节点名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String desc;                          //< 描述信息
        };

        // payload接口数据类型
        public enum SciCamPayloadMode : int
        {
            /// <summary>
            /// PayloadToBitmap accepts only SciCam_PayloadMode_2D. The LP3D values are 10 more than
            /// the matching SciCamLp3dGrabMode: Image 1 → 11, Contour 2 → 12, BatchContour 3 → 13.
            /// </summary>
            SciCam_PayloadMode_Unknown = 0,            //< 未知
            SciCam_PayloadMode_2D = 1,            //< 2D行列图像（非3D相机）
            SciCam_PayloadMode_LP3D_Image = 11,           //< 轮廓点云相机（行拼模式）
            SciCam_PayloadMode_LP3D_Contour = 12,           //< 轮廓点云相机（轮廓点云模式）
            SciCam_PayloadMode_LP3D_BatchContour = 13,           //< 轮廓点云相机（批量轮廓点云模式）
            SciCam_PayloadMode_ACC = 21,           //< 计数统计相机
        }
        /// <summary>
        /// Each value ORs three fields. The top field is 0x01000000 for every Mono, Bayer, SCF1, R,
        /// G, B, Confidence and single-axis Coord3D name, and 0x02000000 for every RGB, BGR, RGBa,
        /// BGRa, YUV, YCbCr, BiColor and multi-axis Coord3D name. Bits 16 to 23 hold a middle
        /// field, and the low field is a running index. Because the index differs for every name,
        /// each value is unique, which the case labels in PayloadToBitmap rely on.
        /// </summary>
        public enum SciCamPixelType : int
        {
            PixelTypeUnknown = 0,

            Mono1p = (0x01000000 | (0x00010000) | 0x0037),
            Mono2p = (0x01000000 | (0x00020000) | 0x0038),
            Mono4p = (0x01000000 | (0x00040000) | 0x0039),
            Mono8s = (0x01000000 | (0x00080000) | 0x0002),
            Mono8 = (0x01000000 | (0x00080000) | 0x0001),
            Mono10 = (0x01000000 | (0x00100000) | 0x0003),
            Mono10p = (0x01000000 | (0x000A0000) | 0x0046),
            Mono12 = (0x01000000 | (0x00100000) | 0x0005),
            Mono12p = (0x01000000 | (0x000C0000) | 0x0047),
            Mono14 = (0x01000000 | (0x00100000) | 0x0025),
            /// <summary>
            /// Mono10 and Mono16 share their top and middle fields (0x01000000 | 0x00100000) and
            /// differ only in the index, 0x0003 against 0x0007. Code must therefore compare whole
            /// values, never just the upper fields.
            /// </summary>
            Mono16 = (0x01000000 | (0x00100000) | 0x0007),
            RGB8 = (0x02000000 | (0x00180000) | 0x0014),
            BGR8 = (0x02000000 | (0x00180000) | 0x0015),
            BayerGR8 = (0x01000000 | (0x00080000) | 0x0008),
            BayerRG8 = (0x01000000 | (0x00080000) | 0x0009),
            BayerGB8 = (0x01000000 | (0x00080000) | 0x000A),
            BayerBG8 = (0x01000000 | (0x00080000) | 0x000B),
            YUV411_8_UYYVYY = (0x02000000 | (0x000C0000) | 0X001E),
            YUV422_8_UYVY = (0x02000000 | (0x00100000) | 0X001F),
            YUV8_UYV = (0x02000000 | (0x00180000) | 0X0020),
            YCbCr709_8_CbYCr = (0x02000000 | (0x00180000) | 0X0040),
            YCbCr709_422_8 = (0x02000000 | (0x00100000) | 0X0041),
            YUV422_8 = (0x02000000 | (0x00100000) | 0X0032),
            RGB565p = (0x02000000 | (0x00100000) | 0X0035),
            BGR565p = (0x02000000 | (0x00100000) | 0X0036),
            Mono10Packed = (0x01000000 | (0x000C0000) | 0x0004),
            Mono12Packed = (0x01000000 | (0x000C0000) | 0x0006),
            BayerGR10 = (0x01000000 | (0x00100000) | 0x000C),
            BayerRG10 = (0x01000000 | (0x00100000) | 0x000D),
            BayerGB10 = (0x01000000 | (0x00100000) | 0x000E),
            BayerBG10 = (0x01000000 | (0x00100000) | 0x000F),
            BayerGR12 = (0x01000000 | (0x00100000) | 0x0010),
            BayerRG12 = (0x01000000 | (0x00100000) | 0x0011),
            BayerGB12 = (0x01000000 | (0x00100000) | 0x0012),
            BayerBG12 = (0x01000000 | (0x00100000) | 0x0013),
            RGBa8 = (0x02000000 | (0x00200000) | 0x0016),
            BGRa8 = (0x02000000 | (0x00200000) | 0x0017),
            RGB10 = (0x02000000 | (0x00300000) | 0x0018),
            BGR10 = (0x02000000 | (0x00300000) | 0x0019),
            RGB12 = (0x02000000 | (0x00300000) | 0x001A),
            BGR12 = (0x02000000 | (0x00300000) | 0x001B),
            RGB10V1Packed = (0x02000000 | (0x00200000) | 0x001C),
            RGB10p32 = (0x02000000 | (0x00200000) | 0x001D),
            RGB8_Planar = (0x02000000 | (0x00180000) | 0x0021),
            RGB10_Planar = (0x02000000 | (0x00300000) | 0x0022),
            RGB12_Planar = (0x02000000 | (0x00300000) | 0x0023),
            RGB16_Planar = (0x02000000 | (0x00300000) | 0x0024),
            BayerGR10Packed = (0x01000000 | (0x000C0000) | 0x0026),
            BayerRG10Packed = (0x01000000 | (0x000C0000) | 0x0027),
            BayerGB10Packed = (0x01000000 | (0x000C0000) | 0x0028),
            BayerBG10Packed = (0x01000000 | (0x000C0000) | 0x0029),
            BayerGR12Packed = (0x01000000 | (0x000C0000) | 0x002A),
            BayerRG12Packed = (0x01000000 | (0x000C0000) | 0x002B),
            BayerGB12Packed = (0x01000000 | (0x000C0000) | 0x002C),
            BayerBG12Packed = (0x01000000 | (0x000C0000) | 0x002D),
            BayerGR16 = (0x01000000 | (0x00100000) | 0x002E),
            BayerRG16 = (0x01000000 | (0x00100000) | 0x002F),
            BayerGB16 = (0x01000000 | (0x00100000) | 0x0030),
            BayerBG16 = (0x01000000 | (0x00100000) | 0x0031),
            RGB16 = (0x02000000 | (0x00300000) | 0x0033),
            RGB12V1Packed = (0x02000000 | (0x00240000) | 0X0034),
            YCbCr8_CbYCr = (0x02000000 | (0x00180000) | 0X003A),
            YCbCr422_8 = (0x02000000 | (0x00100000) | 0X003B),
            YCbCr411_8_CbYYCrYY = (0x02000000 | (0x000C0000) | 0X003C),
            YCbCr601_8_CbYCr = (0x02000000 | (0x00180000) | 0X003D),
            YCbCr601_422_8 = (0x02000000 | (0x00100000) | 0X003E),
            YCbCr601_411_8_CbYYCrYY = (0x02000000 | (0x000C0000) | 0X003F),
            YCbCr709_411_8_CbYYCrYY = (0x02000000 | (0x000C0000) | 0X0042),
            YCbCr422_8_CbYCrY = (0x02000000 | (0x00100000) | 0X0043),
            YCbCr601_422_8_CbYCrY = (0x02000000 | (0x00100000) | 0X0044),
            YCbCr709_422_8_CbYCrY = (0x02000000 | (0x00100000) | 0X0045),
            BGR10p = (0x02000000 | (0x001E0000) | 0X0048),
            BGR12p = (0x02000000 | (0x00240000) | 0X0049),
            BGR14 = (0x02000000 | (0x00300000) | 0X004a),
            BGR16 = (0x02000000 | (0x00300000) | 0X004b),
            BGRa10 = (0x02000000 | (0x00400000) | 0X004c),
            BGRa10p = (0x02000000 | (0x00280000) | 0X004d),
            BGRa12 = (0x02000000 | (0x00400000) | 0X004e),
            BGRa12p = (0x02000000 | (0x00300000) | 0X004f),
            BGRa14 = (0x02000000 | (0x00400000) | 0X0050),
            BGRa16 = (0x02000000 | (0x00400000) | 0X0051),
            BayerBG10p = (0x01000000 | (0x000A0000) | 0x0052),
            BayerBG12p = (0x01000000 | (0x000C0000) | 0x0053),
            BayerGB10p = (0x01000000 | (0x000A0000) | 0x0054),
            BayerGB12p = (0x01000000 | (0x000C0000) | 0x0055),
            BayerGR10p = (0x01000000 | (0x000A0000) | 0x0056),
            BayerGR12p = (0x01000000 | (0x000C0000) | 0x0057),
            BayerRG10p = (0x01000000 | (0x000A0000) | 0x0058),
            BayerRG12p = (0x01000000 | (0x000C0000) | 0x0059),
            YCbCr411_8 = (0x02000000 | (0x000C0000) | 0X005A),
            YCbCr8 = (0x02000000 | (0x00180000) | 0X005B),
            RGB10p = (0x02000000 | (0x001E0000) | 0X005C),
            RGB12p = (0x02000000 | (0x00240000) | 0X005D),
            RGB14 = (0x02000000 | (0x00300000) | 0X005e),
            RGBa10 = (0x02000000 | (0x00400000) | 0X005f),
            RGBa10p = (0x02000000 | (0x00280000) | 0X0060),
            RGBa12 = (0x02000000 | (0x00400000) | 0X0061),
            RGBa12p = (0x02000000 | (0x00300000) | 0X0062),
            RGBa14 = (0x02000000 | (0x00400000) | 0X0063),
            RGBa16 = (0x02000000 | (0x00400000) | 0X0064),
            YCbCr422_10 = (0x02000000 | (0x00200000) | 0X0065),
            YCbCr422_12 = (0x02000000 | (0x00200000) | 0X0066),
            SCF1WBWG8 = (0x01000000 | (0x00080000) | 0x0067),
            SCF1WBWG10 = (0x01000000 | (0x00100000) | 0x0068),
            SCF1WBWG10p = (0x01000000 | (0x000A0000) | 0x0069),
            SCF1WBWG12 = (0x01000000 | (0x00100000) | 0x006a),
            SCF1WBWG12p = (0x01000000 | (0x000C0000) | 0x006b),
            SCF1WBWG14 = (0x01000000 | (0x00100000) | 0x006c),
            SCF1WBWG16 = (0x01000000 | (0x00100000) | 0x006d),
            SCF1WGWB8 = (0x01000000 | (0x00080000) | 0x006e),
            SCF1WGWB10 = (0x01000000 | (0x00100000) | 0x006f),
            SCF1WGWB10p = (0x01000000 | (0x000A0000) | 0x0070),
            SCF1WGWB12 = (0x01000000 | (0x00100000) | 0x0071),
            SCF1WGWB12p = (0x01000000 | (0x000C0000) | 0x0072),
            SCF1WGWB14 = (0x01000000 | (0x00100000) | 0x0073),
            SCF1WGWB16 = (0x01000000 | (0x00100000) | 0x0074),
            SCF1WGWR8 = (0x01000000 | (0x00080000) | 0x0075),
            SCF1WGWR10 = (0x01000000 | (0x00100000) | 0x0076),
            SCF1WGWR10p = (0x01000000 | (0x000A0000) | 0x0077),
            SCF1WGWR12 = (0x01000000 | (0x00100000) | 0x0078),
            SCF1WGWR12p = (0x01000000 | (0x000C0000) | 0x0079),
            SCF1WGWR14 = (0x01000000 | (0x00100000) | 0x007a),
            SCF1WGWR16 = (0x01000000 | (0x00100000) | 0x007b),
            SCF1WRWG8 = (0x01000000 | (0x00080000) | 0x007c),
            SCF1WRWG10 = (0x01000000 | (0x00100000) | 0x007d),
            SCF1WRWG10p = (0x01000000 | (0x000A0000) | 0x007e),
            SCF1WRWG12 = (0x01000000 | (0x00100000) | 0x007f),
            SCF1WRWG12p = (0x01000000 | (0x000C0000) | 0x0080),
            SCF1WRWG14 = (0x01000000 | (0x00100000) | 0x0081),
            SCF1WRWG16 = (0x01000000 | (0x00100000) | 0x0082),
            YCbCr10_CbYCr = (0x02000000 | (0x00300000) | 0X0083),
            YCbCr10p_CbYCr = (0x02000000 | (0x001E0000) | 0X0084),
            YCbCr12_CbYCr = (0x02000000 | (0x00300000) | 0X0085),
            YCbCr12p_CbYCr = (0x02000000 | (0x00240000) | 0X0086),
            YCbCr422_10p = (0x02000000 | (0x00140000) | 0X0087),
            YCbCr422_12p = (0x02000000 | (0x00180000) | 0X0088),
            YCbCr601_10_CbYCr = (0x02000000 | (0x00300000) | 0X0089),
            YCbCr601_10p_CbYCr = (0x02000000 | (0x001E0000) | 0X008a),
            YCbCr601_12_CbYCr = (0x02000000 | (0x00300000) | 0X008b),
            YCbCr601_12p_CbYCr = (0x02000000 | (0x00240000) | 0X008c),
            YCbCr601_422_10 = (0x02000000 | (0x00200000) | 0X008d),
            YCbCr601_422_10p = (0x02000000 | (0x00140000) | 0X008e),
            YCbCr601_422_12 = (0x02000000 | (0x00200000) | 0X008f),
            YCbCr601_422_12p = (0x02000000 | (0x00180000) | 0X0090),
            YCbCr709_10_CbYCr = (0x02000000 | (0x00300000) | 0X0091),
            YCbCr709_10p_CbYCr = (0x02000000 | (0x001E0000) | 0X0092),
            YCbCr709_12_CbYCr = (0x02000000 | (0x00300000) | 0X0093),
            YCbCr709_12p_CbYCr = (0x02000000 | (0x00240000) | 0X0094),
            YCbCr709_422_10 = (0x02000000 | (0x00200000) | 0X0095),
            YCbCr709_422_10p = (0x02000000 | (0x00140000) | 0X0096),
            YCbCr709_422_12 = (0x02000000 | (0x00200000) | 0X0097),
            YCbCr709_422_12p = (0x02000000 | (0x00180000) | 0X0098),
            YCbCr422_10_CbYCrY = (0x02000000 | (0x00200000) | 0X0099),
            YCbCr422_10p_CbYCrY = (0x02000000 | (0x00140000) | 0X009a),
            YCbCr422_12_CbYCrY = (0x02000000 | (0x00200000) | 0X009b),
            YCbCr422_12p_CbYCrY = (0x02000000 | (0x00180000) | 0X009c),
            YCbCr601_422_10_CbYCrY = (0x02000000 | (0x00200000) | 0X009d),
            YCbCr601_422_10p_CbYCrY = (0x02000000 | (0x00140000) | 0X009e),
            YCbCr601_422_12_CbYCrY = (0x02000000 | (0x00200000) | 0X009f),
            YCbCr601_422_12p_CbYCrY = (0x02000000 | (0x00180000) | 0X00a0),
            YCbCr709_422_10_CbYCrY = (0x02000000 | (0x00200000) | 0X00a1),
            YCbCr709_422_10p_CbYCrY = (0x02000000 | (0x00140000) | 0X00a2),
            YCbCr709_422_12_CbYCrY = (0x02000000 | (0x00200000) | 0X00a3),
            YCbCr709_422_12p_CbYCrY = (0x02000000 | (0x00180000) | 0X00a4),
            BiColorRGBG8 = (0x02000000 | (0x00100000) | 0x00A5),
            BiColorBGRG8 = (0x02000000 | (0x00100000) | 0x00A6),
            BiColorRGBG10 = (0x02000000 | (0x00200000) | 0x00A7),
            BiColorRGBG10p = (0x02000000 | (0x00140000) | 0x00A8),
            BiColorBGRG10 = (0x02000000 | (0x00200000) | 0x00A9),
            BiColorBGRG10p = (0x02000000 | (0x00140000) | 0x00AA),
            BiColorRGBG12 = (0x02000000 | (0x00200000) | 0x00AB),
            BiColorRGBG12p = (0x02000000 | (0x00180000) | 0x00AC),
            BiColorBGRG12 = (0x02000000 | (0x00200000) | 0x00AD),
            BiColorBGRG12p = (0x02000000 | (0x00180000) | 0x00AE),
            Coord3D_A8 = (0x01000000 | (0x00080000) | 0x00AF),
            Coord3D_B8 = (0x01000000 | (0x00080000) | 0x00B0),
            Coord3D_C8 = (0x01000000 | (0x00080000) | 0x00B1),
            Coord3D_ABC8 = (0x02000000 | (0x00180000) | 0X00b2),
            Coord3D_ABC8_Planar = (0x02000000 | (0x00180000) | 0X00b3),
            Coord3D_AC8 = (0x02000000 | (0x00100000) | 0X00b4),
            Coord3D_AC8_Planar = (0x02000000 | (0x00100000) | 0X00b5),
            Coord3D_A16 = (0x01000000 | (0x00100000) | 0x00B6),
            Coord3D_B16 = (0x01000000 | (0x00100000) | 0x00B7),
            Coord3D_C16 = (0x01000000 | (0x00100000) | 0x00B8),
            Coord3D_ABC16 = (0x02000000 | (0x00300000) | 0X00b9),
            Coord3D_ABC16_Planar = (0x02000000 | (0x00300000) | 0X00ba),
            Coord3D_AC16 = (0x02000000 | (0x00200000) | 0X00bb),
            Coord3D_AC16_Planar = (0x02000000 | (0x00200000) | 0X00bc),
            Coord3D_A32f = (0x01000000 | (0x00200000) | 0x00bd),
            Coord3D_B32f = (0x01000000 | (0x00200000) | 0x00be),
            Coord3D_C32f = (0x01000000 | (0x00200000) | 0x00bf),
            Coord3D_ABC32f = (0x02000000 | (0x00600000) | 0X00c0),
            Coord3D_ABC32f_Planar = (0x02000000 | (0x00600000) | 0X00c1),
            Coord3D_AC32f = (0x02000000 | (0x00400000) | 0X00c2),
            Coord3D_AC32f_Planar = (0x02000000 | (0x00400000) | 0X00c3),
            Confidence1 = (0x01000000 | (0x00080000) | 0x00C4),
            Confidence1p = (0x01000000 | (0x00010000) | 0x00C5),
            Confidence8 = (0x01000000 | (0x00080000) | 0x00C6),
            Confidence16 = (0x01000000 | (0x00100000) | 0x00C7),
            Confidence32f = (0x01000000 | (0x00200000) | 0x00C8),
            R8 = (0x01000000 | (0x00080000) | 0x00C9),
            R10 = (0x01000000 | (0x000A0000) | 0x00CA),
            R12 = (0x01000000 | (0x000C0000) | 0x00CB),
            R16 = (0x01000000 | (0x00100000) | 0x00CC),
            G8 = (0x01000000 | (0x00080000) | 0x00CD),
            G10 = (0x01000000 | (0x000A0000) | 0x00CE),
            G12 = (0x01000000 | (0x000C0000) | 0x00CF),
            G16 = (0x01000000 | (0x00100000) | 0x00D0),
            B8 = (0x01000000 | (0x00080000) | 0x00D1),
            B10 = (0x01000000 | (0x000A0000) | 0x00D2),
            B12 = (0x01000000 | (0x000C0000) | 0x00D3),
            B16 = (0x01000000 | (0x00100000) | 0x00D4),
            Coord3D_A10p = (0x01000000 | (0x000A0000) | 0x00D5),
            Coord3D_B10p = (0x01000000 | (0x000A0000) | 0x00D6),
            Coord3D_C10p = (0x01000000 | (0x000A0000) | 0x00D7),
            Coord3D_A12p = (0x01000000 | (0x000C0000) | 0x00D8),
            Coord3D_B12p = (0x01000000 | (0x000C0000) | 0x00D9),
            Coord3D_C12p = (0x01000000 | (0x000C0000) | 0x00DA),
            Coord3D_ABC10p = (0x02000000 | (0x001E0000) | 0X00db),
            Coord3D_ABC10p_Planar = (0x02000000 | (0x001E0000) | 0X00dc),
            Coord3D_ABC12p = (0x02000000 | (0x00240000) | 0X00de),
            Coord3D_ABC12p_Planar = (0x02000000 | (0x00240000) | 0X00df),
            Coord3D_AC10p = (0x02000000 | (0x00140000) | 0X00f0),
            Coord3D_AC10p_Planar = (0x02000000 | (0x00140000) | 0X00f1),
            Coord3D_AC12p = (0x02000000 | (0x00180000) | 0X00f2),
            Coord3D_AC12p_Planar = (0x02000000 | (0x00180000) | 0X00f3),
            YCbCr2020_8_CbYCr = (0x02000000 | (0x00180000) | 0X00f4),
            YCbCr2020_10_CbYCr = (0x02000000 | (0x00300000) | 0X00f5),
            YCbCr2020_10p_CbYCr = (0x02000000 | (0x001E0000) | 0X00f6),
            YCbCr2020_12_CbYCr = (0x02000000 | (0x00300000) | 0X00f7),
            YCbCr2020_12p_CbYCr = (0x02000000 | (0x00240000) | 0X00f8),
            YCbCr2020_411_8_CbYYCrYY = (0x02000000 | (0x000C0000) | 0X00f9),
            YCbCr2020_422_8 = (0x02000000 | (0x00100000) | 0X00fa),
            YCbCr2020_422_8_CbYCrY = (0x02000000 | (0x00100000) | 0X00fb),
            YCbCr2020_422_10 = (0x02000000 | (0x00200000) | 0X00fc),
            YCbCr2020_422_10_CbYCrY = (0x02000000 | (0x00200000) | 0X00fd),
            YCbCr2020_422_10p = (0x02000000 | (0x00140000) | 0X00fe),
            YCbCr2020_422_10p_CbYCrY = (0x02000000 | (0x00140000) | 0X00ff),
            YCbCr2020_422_12 = (0x02000000 | (0x00200000) | 0X0100),
            YCbCr2020_422_12_CbYCrY = (0x02000000 | (0x00200000) | 0X0101),
            YCbCr2020_422_12p = (0x02000000 | (0x00180000) | 0X0102),
            YCbCr2020_422_12p_CbYCrY = (0x02000000 | (0x00180000) | 0X0103),
            Mono14p = (0x01000000 | (0x000E0000) | 0x0104),
            BayerGR14p = (0x01000000 | (0x000E0000) | 0x0105),
            BayerRG14p = (0x01000000 | (0x000E0000) | 0x0106),
            BayerGB14p = (0x01000000 | (0x000E0000) | 0x0107),
            BayerBG14p = (0x01000000 | (0x000E0000) | 0x0108),
            BayerGR14 = (0x01000000 | (0x00100000) | 0x0109),
            BayerRG14 = (0x01000000 | (0x00100000) | 0x010A),
            BayerGB14 = (0x01000000 | (0x00100000) | 0x010B),
            BayerBG14 = (0x01000000 | (0x00100000) | 0x010C),
            BayerGR4p = (0x01000000 | (0x00040000) | 0x010D),
            BayerRG4p = (0x01000000 | (0x00040000) | 0x010E),
            BayerGB4p = (0x01000000 | (0x00040000) | 0x010F),
            BayerBG4p = (0x01000000 | (0x00040000) | 0x0110),
        }
        // 图像属性结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_IMAGE_ATTRIBUTE
        {
            /// <summary>
            /// Marshalled as six 8-byte fields (48), the pixel type (4) and 32 reserved bytes, 84
            /// bytes in all, padded to 88 for 8-byte alignment. PayloadToBitmap and the convert
            /// methods pass it by ref as the description of the source image.
            /// </summary>
            public UInt64 width;                    //< 图像宽度
            public UInt64 height;                   //< 图像高度
            public UInt64 offsetX;                  //< 图像X偏移
            public UInt64 offsetY;                  //< 图像Y偏移
            public UInt64 paddingX;                 //< 图像X填充
            public UInt64 paddingY;                 //< 图像Y填充
            /// <summary>
            /// PayloadToBitmap switches on this field to choose a Mono8 or an RGB8 conversion
            /// target.
            /// </summary>
            public SciCamPixelType pixelType;               //< 像素格式
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] reserve;                  //< 保留
        }

        // 数据类型
        public enum SciCamPayloadDataType : int
        {
            /// <summary>
            /// Per the comments the element sizes are 1, 1, 2, 2, 4, 4 and 8 bytes in order.
            /// PayloadLP3DGetContourManualFree sizes its buffer at 4 bytes per point for INT and 2
            /// for USHORT.
            /// </summary>
            SciCam_Payload_DataType_UCHAR = 0,    //< 无符号8位整数
            SciCam_Payload_DataType_CHAR = 1,    //< 有符号8位整数
            SciCam_Payload_DataType_USHORT = 2,    //< 无符号16位整数
            SciCam_Payload_DataType_SHORT = 3,    //< 有符号16位整数
            SciCam_Payload_DataType_INT = 4,    //< 32位整数
            SciCam_Payload_DataType_FLOAT = 5,    //< 32位浮点数
            SciCam_Payload_DataType_DOUBLE = 6,    //< 64位浮点数
        }

        // 3D数据的信息结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_SL3D_3DDATA_INFO
        {
            /// <summary>
            /// Eight doubles (64 bytes) plus modelType and 63 reserved bytes make 128, a multiple
            /// of 8, so the struct nests in SCI_CAM_SL3D_DATA without trailing padding.
            /// </summary>
            public Double minValue;			//< Z向最小值
            public Double maxValue;			//< Z向最大值
            public Double resolutionX;      //< X向（列向）点云分辨率
            public Double resolutionY;      //< Y向（行向）点云分辨率
            public Double resolutionZ;      //< Z向点云分辨率
            public Double offsetX;				//< X向偏移量
            public Double offsetY;				//< Y向偏移量
            public Double offsetZ;				//< Z向偏移量

            public byte modelType;				//< 模型类型 0-世界坐标系（标定过的点云，点坐标有实际的物理尺寸（单位：mm）） 1-像素坐标系（没有标定过的点云，点坐标没有任何物理尺寸，视差图属于此类型）
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 63)]
            public byte[] reserve;          //< 保留					
        }

        // 结构化光3D相机设备类型
        public enum SciCamPayloadSL3DDeviceType : int
        {
            SciCam_payload_SL_DeviceType_Unknown = 0,		//< 未知
            SciCam_payload_SL_DeviceType_Striped = 2,		//< 条纹相机
            SciCam_payload_SL_DeviceType_Speckle = 3,		//< 散斑相机
        }

        // 结构化光3D相机payload输出目标数据枚举
        public enum SciCamPayloadSL3DTargetDataType : int
        {
            // 2D图
            SciCam_payload_SL_2D = 0, //< 普通2D相机

            // 条纹微分光相机
            SciCam_payload_SL_Striped_3D = 10, //< 条纹相机-3D
            /// <summary>
            /// Values are grouped by camera kind: 0 for plain 2D, 10 to 19 for striped cameras and
            /// 40 to 45 for speckle cameras, so the range a value falls in names its camera kind.
            /// </summary>
            SciCam_payload_SL_Striped_2D_Left = 11, //< 条纹相机-2D左相机
            SciCam_payload_SL_Striped_2D_Right = 12, //< 条纹相机-2D右相机
            SciCam_payload_SL_Striped_2D_LeftModulation = 13, //< 条纹相机-左调制度图
            SciCam_payload_SL_Striped_2D_RightModulation = 14, //< 条纹相机-右调制度图
            SciCam_payload_SL_Striped_2D_LeftModulationContrast = 15, //< 条纹相机-左相机用于调整条纹反差的调制度图
            SciCam_payload_SL_Striped_2D_RightModulationContrast = 16, //< 条纹相机-右相机用于调整条纹反差的调制度图
            SciCam_payload_SL_Striped_2D_LeftStripe = 17, //< 条纹相机-左侧条纹图（可用于检测反差是否足够）
            SciCam_payload_SL_Striped_2D_RightStripe = 18, //< 条纹相机-右侧条纹图（可用于检测反差是否足够）
            SciCam_payload_SL_Striped_2D_Quality = 19, //< 条纹相机-左相机像质图

            // 散斑光相机
            SciCam_payload_SL_Speckle_3D = 40, //< 散斑相机-3D
            SciCam_payload_SL_Speckle_2D_Left = 41, //< 散斑相机-2D左相机
            SciCam_payload_SL_Speckle_2D_Right = 42, //< 散斑相机-2D右相机
            SciCam_payload_SL_Speckle_2D_LeftEpipolarRectification = 43, //< 散斑相机-2D极线矫正后的左相机
            SciCam_payload_SL_Speckle_2D_RightEpipolarRectification = 44, //< 散斑相机-2D极线矫正后的右相机
            SciCam_payload_SL_Speckle_2D_Color = 45, //< 散斑相机-彩图
        }

        // 结构化光3D相机payload中3D数据的结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_SL3D_DATA
        {
            public SciCamPayloadSL3DDeviceType deviceType;            //< 设备类型
            public SciCamPayloadSL3DTargetDataType imageType;			  //< 图像类型
            public byte imageNum;					  //< 图像数量
            public byte calculated;				  //< 是否已经经过计算 0代表未经过计算数据无效 1代表已经经过计算
            public SciCamPixelType pixelFormat;					  //< 像素类型
            public uint width;						  //< 宽度
            public uint height;						  //< 高
            public uint step;						  //< 步长，1像素所占的字节数
            public ushort channel;		                  //< 图像通道，普通二维图像为1，彩色二维图像为3，高度图为1
            public SciCamPayloadDataType dataType;						  //< 数据类型
            public SCI_CAM_SL3D_3DDATA_INFO RangeImageInfo;	          //< 高度图信息
            /// <summary>
            /// data is a raw native address copied out by value, and no method in this wrapper
            /// copies or frees the memory behind it. Per the step comment its size is width ×
            /// height × step, for example 1280 × 1024 × 4 = 5,242,880 bytes.
            /// </summary>
            public IntPtr data;                          //< 高度图，点云像素的实际高度 	
        }

        // 结构化光3D相机payload中metadata属性信息，一般情况可忽略次类型的帧头信息
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_SL3D_META
        {
            public SciCamPayloadSL3DDeviceType deviceType;			//< 设备类型
            public Int16 version;							//< 序列化超接口版本号
            public UInt32 frameId;							//< 帧ID
            /// <summary>
            /// U1 marshals finished as a single byte. Without it a struct Boolean would marshal as
            /// four bytes and shift the reserved bytes that follow.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean finished;						//< 当前帧信息处理是否完成
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public byte[] reserve;          //< 保留
        }

        // payload属性信息结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_PAYLOAD_ATTRIBUTE
        {
            public UInt64 frameID;                  //< 当前帧的帧ID
            /// <summary>
            /// With U1 each flag is one byte, so isComplete sits at offset 8 and hasChunk at 9, and
            /// padding then puts timeStamp at 16.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean isComplete;              //< 当前帧是否完整
            [MarshalAs(UnmanagedType.U1)]
            public Boolean hasChunk;                //< 当前帧是否有附加数据（包含附加数据时payload数据排布为{帧头数据，图像数据，附加数据}）
            public UInt64 timeStamp;                //< 当前帧时间戳
            public SciCamPayloadMode payloadMode;             //< payload数据类型
            public SCI_CAM_IMAGE_ATTRIBUTE imgAttr;               //< 图像属性
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] reserve;                  //< 保留
        }

        // payload高级属性信息结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_PAYLOAD_ATTRIBUTE_EX
        {
            /// <summary>
            /// Unlike SCI_CAM_PAYLOAD_ATTRIBUTE, the image geometry is inline rather than a nested
            /// SCI_CAM_IMAGE_ATTRIBUTE, timeStamp is only 32 bits, and per-frame counters,
            /// exposure, gain and packet statistics are added.
            /// </summary>
            public UInt64 frameID;                  //< 当前帧的帧ID
            [MarshalAs(UnmanagedType.U1)]
            public Boolean isComplete;              //< 当前帧是否完整
            [MarshalAs(UnmanagedType.U1)]
            public Boolean hasChunk;                //< 当前帧是否有附加数据（包含附加数据时payload数据排布为{帧头数据，图像数据，附加数据}）
            public SciCamPayloadMode payloadMode;             //< payload数据类型
            public UInt64 width;                    //< 图像宽度
            public UInt64 height;                   //< 图像高度
            public UInt64 offsetX;                  //< 图像X偏移
            public UInt64 offsetY;                  //< 图像Y偏移
            public UInt64 paddingX;                 //< 图像X填充
            public UInt64 paddingY;                 //< 图像Y填充
            public SciCamPixelType pixelType;               //< 像素格式
            public UInt32 timeStamp;                //< 相机时间戳低32位（附加数据时间不可用）
            public UInt32 counter;                  //< 相机采集计数（附加数据时间不可用）
            public UInt32 framecounter;             //< 相机帧率计数（附加数据时间不可用）
            public float exposure;                  //< 当前帧曝光时间（附加数据曝光不可用）
            public float gain;                      //< 当前帧数字增益（附加数据增益不可用）
            public UInt64 lostPacketCount;          //< 丢包数量
            public UInt64 requestResendPacketCount; //< 请求重发包总数
            public UInt64 resendPacketCount;        //< 重发包总数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] reserve;                  //< 保留
        }

        // 附加数据（ChunkData）的结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_CHUNK
        {
            public UInt64 id;		//< 附加数据的ID
            public UInt64 len;						//< 附加数据长度
            public IntPtr data;						//< 附加数据地址
        }

        // ChunkData列表结构体
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_CHUNK_LIST
        {
            /// <summary>
            /// chunk always has 256 elements after marshalling, so loop to count, not chunk.Length.
            /// </summary>
            public UInt32 count;					//< ChunkData条数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public SCI_CAM_CHUNK[] chunk;			//< 最多256条
        }

        // 录制视频相关

        // 视频封装类型枚举
        public enum SciRecordFormatType : int
        {
            SciRecordFormatType_Undefined = 0,
            SciRecordFormatType_AVI = 1,
        }

        // 录制视频相关的信息
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SCI_RECORD_INFO
        {
            /// <summary>
            /// Passed by value to StartRecord. strFilePath marshals as a pointer to an ANSI copy
            /// made for the call, so the path has to be representable in the system ANSI code page.
            /// </summary>
            public SciCamPixelType pixelType;			//< 录制视频的像素类型
            public uint width;						//< 帧宽
            public uint height;					//< 帧高
            public float frameRate;					//< 帧率
            public uint quality;					//< 视频录制质量 1~100 100代表最高质量
            public SciRecordFormatType formatType;					//< 待录制视频类型
            [MarshalAs(UnmanagedType.LPStr)]
            public string strFilePath;			//< 录制视频存储路径

        }

        //LP3D轮廓数据模式枚举
        public enum SciCamLp3dGrabMode : int
        {
            SciCam_GrabMode_LP3D_None = 0, //< 取流模式默认为行拼模式
            SciCam_GrabMode_LP3D_Image = 1, //< 行拼模式
            SciCam_GrabMode_LP3D_Contour = 2, //< 轮廓点云模式
            SciCam_GrabMode_LP3D_BatchContour = 3, //< 批量轮廓点云模式
        }

        //LP3D轮廓数据数据结构
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_LP3D_META
        {
            /// <summary>
            /// Sequential layout puts version at 0, frameId at 8 after padding, index at 16,
            /// finished and depthBit at 20 and 21, and pointCount at 22, for 24 bytes in all.
            /// </summary>
            public UInt16 version; //< 轮廓数据协议版本号
            public UInt64 frameId; //< 帧ID
            public UInt32 index; //< 批量模式下当前有效轮廓的索引值
            [MarshalAs(UnmanagedType.U1)]
            public Boolean finished; //< 数据是否传输完成
            public byte depthBit; //< 一个有效数据的有效比特位数
            /// <summary>
            /// This field is 16 bits, while PayloadLP3DGetPointCounts reports an Int64. The
            /// ManualFree helpers size their buffers from the Int64.
            /// </summary>
            public UInt16 pointCount;
        }

        // 设备事件消息
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void fnOnEventDelegate(ref SCI_CAM_EVENT evt, IntPtr tag);

        // payload回调
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void fnOnPayloadDelegate(IntPtr payload, IntPtr tag);

        /// <summary>
        /// Every extern here is Cdecl. String parameters use the default DllImport marshalling,
        /// which passes them as null-terminated ANSI copies that last for the call only. Most
        /// public methods below forward to exactly one of these, with the handle or payload added.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// A bare file name, so the loader searches the platform's normal library path. Every
            /// DllImport in this class reads this constant.
            /// </summary>
            const string dllPath = "SciCamSDK.dll";

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetSDKVersion();

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetSDKLogPath(string logPath);

            /// <summary>
            /// devInfos is a raw pointer so the wrapper can allocate the 591,876-byte list itself
            /// and marshal it back only on success.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_DiscoveryDevices(IntPtr devInfos, uint tlType);

            /// <summary>
            /// phDev is written by the native call. CreateDevice passes m_hDev itself, so the
            /// handle lands directly in the field.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_CreateDevice(ref IntPtr phDev, ref SCI_DEVICE_INFO devInfo);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_DeleteDevice(IntPtr hDev);

            /// <summary>
            /// The delegate becomes a native function pointer for this call, and the marshaller
            /// does not keep the delegate alive afterwards.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_RegisterEventCallback(IntPtr hDev, fnOnEventDelegate fn, IntPtr tag);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_OpenDevice(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_CloseDevice(IntPtr hDev);

            /// <summary>
            /// I1 reads the native result as one byte. Without it a bool return would be read as a
            /// four-byte value.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SciCam_IsDeviceOpen(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SciCam_IsGrabbing(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_RegisterPayloadCallBack(IntPtr hDev, fnOnPayloadDelegate fn, IntPtr tag, Boolean autoFree);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetGrabStrategy(IntPtr hDev, ref SciCamGrabStrategy pStrategy);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetGrabStrategy(IntPtr hDev, SciCamGrabStrategy grabStrategy);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetGrabTimeout(IntPtr hDev, ref UInt32 pTimeout);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetGrabTimeout(IntPtr hDev, UInt32 timeout);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetGrabBufferCount(IntPtr hDev, ref UInt32 pBufferCount);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetGrabBufferCount(IntPtr hDev, UInt32 bufferCount);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_StartGrabbing(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_StopGrabbing(IntPtr hDev);

            /// <summary>
            /// ppayload receives a native payload handle, which the wrapper never inspects.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Grab(IntPtr hDev, ref IntPtr ppayload);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_FreePayload(IntPtr hDev, IntPtr payload);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_ClearPayloadBuffer(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetIntValue(IntPtr hDev, string key, ref SCI_NODE_VAL_INT pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetIntValue(IntPtr hDev, string key, Int64 val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetFloatValue(IntPtr hDev, string key, ref SCI_NODE_VAL_FLOAT pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetFloatValue(IntPtr hDev, string key, Double val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetBoolValue(IntPtr hDev, string key, ref bool pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetBoolValue(IntPtr hDev, string key, Boolean val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetStringValue(IntPtr hDev, string key, ref SCI_NODE_VAL_STRING pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetStringValue(IntPtr hDev, string key, string val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetEnumValue(IntPtr hDev, string key, ref SCI_NODE_VAL_ENUM pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetEnumValue(IntPtr hDev, string key, Int64 val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetEnumValueByString(IntPtr hDev, string key, string val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetCommandValue(IntPtr hDev, string key);

            /// <summary>
            /// nodes may be IntPtr.Zero; GetNodes uses that form to ask for nodesCount alone.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodes(IntPtr hDev, IntPtr nodes, ref UInt32 nodesCount);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeType(IntPtr hDev, string key, ref SciCamNodeType pType);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeNameSpace(IntPtr hDev, string key, ref SciCamNodeNameSpace pNameSpace);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeVisibility(IntPtr hDev, string key, ref SciCamNodeVisibility pVisibility);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeAccessMode(IntPtr hDev, string key, ref SciCamNodeAccessMode pAccessMode);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_FeatureSave(IntPtr hDev, string strFileName);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_FeatureLoad(IntPtr hDev, string strFileName);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetIntValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_INT pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetIntValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, Int64 val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetFloatValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_FLOAT pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetFloatValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, Double val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetBoolValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref bool pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetBoolValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, Boolean val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetStringValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_STRING pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetStringValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, string val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetEnumValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_ENUM pVal);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetEnumValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, Int64 val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetEnumValueByStringEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, string val);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_SetCommandValueEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodesEx(IntPtr hDev, SciCamDeviceXmlType xmlType, IntPtr nodes, ref UInt32 nodesCount);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeTypeEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SciCamNodeType pType);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeNameSpaceEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SciCamNodeNameSpace pNameSpace);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeVisibilityEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SciCamNodeVisibility pVisibility);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_GetNodeAccessModeEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string key, ref SciCamNodeAccessMode pAccessMode);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_FeatureSaveEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string strFileName);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_FeatureLoadEx(IntPtr hDev, SciCamDeviceXmlType xmlType, string strFileName);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Gige_ModifyCamIp(string sn, UInt32 ip, UInt32 mask, UInt32 gateway);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_CL_OpenCam(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_CL_CloseCam(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            [return: MarshalAs(UnmanagedType.I1)]
            internal static extern bool SciCam_CL_IsCamOpen(IntPtr hDev);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_LP3D_SetGrabType(IntPtr hDev, SciCamLp3dGrabMode mode);


            /// <summary>
            /// recoredInfo is passed by value, so the native side gets a copy of the struct,
            /// including the pointer to the marshalled path.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_StartRecord(IntPtr hDev, SCI_RECORD_INFO recoredInfo);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_InputOneFrame(IntPtr hDev, IntPtr payload);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_StopRecord(IntPtr hDev);


            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_GetAttribute(IntPtr payload, ref SCI_CAM_PAYLOAD_ATTRIBUTE pAttr);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_GetAttributeEx(IntPtr payload, ref SCI_CAM_PAYLOAD_ATTRIBUTE_EX pAttr);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_GetImage(IntPtr payload, ref IntPtr pImg);


            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_GetChunkList(IntPtr payload, ref SCI_CAM_CHUNK_LIST pChunkList);

            /// <summary>
            /// An IntPtr.Zero dstImg asks only for the size, which comes back in dstImgSize.
            /// PayloadToBitmap, the size helpers and the ManualFree helpers all rely on this
            /// two-call pattern.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_ConvertImage(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType,
                IntPtr dstImg, ref long dstImgSize, Boolean zoom);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_ConvertImageEx(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType,
                IntPtr dstImg, ref long dstImgSize, Boolean zoom, int algorithmType);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_SaveImage(string filePath, SciCamPixelType pixelType, IntPtr img, long width, long height);


            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_LP3D_GetMeta(IntPtr payload, ref SCI_CAM_LP3D_META pMeta);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_LP3D_GetImage(IntPtr payload, ref IntPtr pImage);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_LP3D_GetPointCounts(IntPtr payload, ref Int64 pointCount);

            /// <summary>
            /// invalidValue is a pointer, not a value, which is why PayloadLP3DGetContourManualFree
            /// first writes its int into a four-byte native cell.
            /// </summary>
            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_LP3D_GetContour(IntPtr payload, SciCamPayloadDataType dataType, IntPtr pContour, IntPtr invalidValue);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_LP3D_GetGray(IntPtr payload, IntPtr pGray);


            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_SL3D_GetMeta(IntPtr payload, ref SCI_CAM_SL3D_META pMeta);

            [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint SciCam_Payload_SL3D_GetData(IntPtr payload, SciCamPayloadSL3DTargetDataType tgData, ref SCI_CAM_SL3D_DATA pData);
        }

        /// <summary>
        /// Static and needs no device handle. The raw uint is returned exactly as the SDK gives it.
        /// </summary>
        static public UInt32 GetSDKVersion()
        {
            return NativeMethods.SciCam_GetSDKVersion();
        }

        /// <summary>
        /// Static and needs no device. The return is the SDK's code for the call.
        /// </summary>
        static public UInt32 SetSDKLogPath(string logPath)
        {
            return NativeMethods.SciCam_SetSDKLogPath(logPath);
        }

        /// <summary>
        /// devInfos is overwritten only when the SDK returns OBVARIX_OK; on any other code it keeps
        /// what the caller passed, so check the return before reading it. tlType takes SciCamTLType
        /// values cast to uint, for example (uint)SciCamTLType.SciCam_TLType_All = 0x1FF.
        /// </summary>
        static public UInt32 DiscoveryDevices(ref SCI_DEVICE_INFO_LIST devInfos, UInt32 tlType)
        {
            IntPtr pDevInfos = IntPtr.Zero;
            // 4 + 256 × 2312 = 591,876 bytes, allocated fresh on each call.
            int size = Marshal.SizeOf(typeof(SCI_DEVICE_INFO_LIST));
            try
            {
                // AllocHGlobal does not zero the memory, so only what the native call writes is
                // meaningful, and the list is read back only on success.
                pDevInfos = Marshal.AllocHGlobal(size);

                uint ret = NativeMethods.SciCam_DiscoveryDevices(pDevInfos, tlType);
                if (ret == OBVARIX_OK)
                {
                    // PtrToStructure copies the native list, every fixed array and string
                    // included, into managed memory, so the buffer can be freed right after.
                    devInfos = (SCI_DEVICE_INFO_LIST)Marshal.PtrToStructure(pDevInfos, typeof(SCI_DEVICE_INFO_LIST));
                }

                return ret;
            }
            finally
            {
                // The Zero check covers AllocHGlobal throwing, in which case pDevInfos never
                // received a value.
                if (pDevInfos != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pDevInfos);
                }
            }
        }

        //获取GigeVision设备详细信息
        static public UInt32 GetGigeInfo(SCI_DEVICE_INFO devInfo, ref SCI_DEVICE_GIGE_INFO gigeInfo)
        {
            // Exact equality: any tlType other than the Gige bit 0x1, a combined value included,
            // is refused with SCI_ERR_CAMERA_PARAM_INVALID, and gigeInfo is left as it was.
            if (devInfo.tlType != SciCamTLType.SciCam_TLType_Gige)
            {
                return SCI_ERR_CAMERA_PARAM_INVALID;
            }

            // ByteToStruct copies the first 480 of the union's 2048 bytes. For a marshalled entry,
            // 480 ≤ 2048 means it never returns null here, so the cast always has an object to
            // unbox.
            gigeInfo = (SCI_DEVICE_GIGE_INFO)ByteToStruct(devInfo.info.gigeInfo, typeof(SCI_DEVICE_GIGE_INFO));

            return OBVARIX_OK;
        }

        //获取USB3Vision设备详细信息
        static public UInt32 GetUsb3Info(SCI_DEVICE_INFO devInfo, ref SCI_DEVICE_USB3_INFO u3vInfo)
        {
            // Same check as GetGigeInfo, for the USB3 bit 0x2.
            if (devInfo.tlType != SciCamTLType.SciCam_TLType_Usb3)
            {
                return SCI_ERR_CAMERA_PARAM_INVALID;
            }

            // Reads the first 577 union bytes as the USB3 layout.
            u3vInfo = (SCI_DEVICE_USB3_INFO)ByteToStruct(devInfo.info.usb3Info, typeof(SCI_DEVICE_USB3_INFO));

            return OBVARIX_OK;
        }

        //获取Camera Link设备详细信息
        static public UInt32 GetClInfo(SCI_DEVICE_INFO devInfo, ref SCI_DEVICE_CL_INFO clInfo)
        {
            // Only the plain CL bit 0x4 passes. An entry tagged with SciCam_TLType_CL_CAM_ONLY
            // (0x8000) is refused.
            if (devInfo.tlType != SciCamTLType.SciCam_TLType_CL)
            {
                return SCI_ERR_CAMERA_PARAM_INVALID;
            }

            // Reads the first 1032 of the 2048 union bytes.
            clInfo = (SCI_DEVICE_CL_INFO)ByteToStruct(devInfo.info.clInfo, typeof(SCI_DEVICE_CL_INFO));

            return OBVARIX_OK;
        }
        //获取CoaXPress设备详细信息
        static public UInt32 GetCxpInfo(SCI_DEVICE_INFO devInfo, ref SCI_DEVICE_CXP_INFO cxpInfo)
        {
            // Same check, for the CoaXPress bit 0x8.
            if (devInfo.tlType != SciCamTLType.SciCam_TLType_CXP)
            {
                return SCI_ERR_CAMERA_PARAM_INVALID;
            }

            // SCI_DEVICE_CXP_INFO is the full 2048 bytes, so this copies the whole union into the
            // extend array.
            cxpInfo = (SCI_DEVICE_CXP_INFO)ByteToStruct(devInfo.info.cxpInfo, typeof(SCI_DEVICE_CXP_INFO));

            return OBVARIX_OK;
        }

        /// <summary>
        /// Static: the camera is chosen by its serial number string, not by m_hDev, so this works
        /// on a camera no instance has created or opened.
        /// </summary>
        static public UInt32 Gige_ModifyCamIp(string sn, UInt32 ip, UInt32 mask, UInt32 gateway)
        {
            return NativeMethods.SciCam_Gige_ModifyCamIp(sn, ip, mask, gateway);
        }

        /// <summary>
        /// devInfo is normally an entry from DiscoveryDevices and is passed by ref, as the native
        /// signature requires. The new handle goes straight into m_hDev, replacing any earlier
        /// value there.
        /// </summary>
        public UInt32 CreateDevice(ref SCI_DEVICE_INFO devInfo)
        {
            return NativeMethods.SciCam_CreateDevice(ref m_hDev, ref devInfo);
        }

        /// <summary>
        /// m_hDev is cleared even when the native call fails, so afterwards the instance holds
        /// IntPtr.Zero and later instance calls forward that.
        /// </summary>
        public UInt32 DeleteDevice()
        {
            UInt32 u32Ret = NativeMethods.SciCam_DeleteDevice(m_hDev);
            m_hDev = IntPtr.Zero;

            return u32Ret;
        }

        /// <summary>
        /// Keep a reference to fn, for example in a field, for as long as the SDK may call it. The
        /// marshaller does not keep the delegate alive, and once it is collected the native side is
        /// left holding a dangling function pointer. Compare evt.id with SCI_CAM_EVENT_OFFLINE or
        /// SCI_CAM_EVENT_FRAME_SKIP in the handler.
        /// </summary>
        public UInt32 RegisterEventCallback(fnOnEventDelegate fn, IntPtr tag)
        {
            return NativeMethods.SciCam_RegisterEventCallback(m_hDev, fn, tag);
        }

        public UInt32 OpenDevice()
        {
            return NativeMethods.SciCam_OpenDevice(m_hDev);
        }

        /// <summary>
        /// Leaves m_hDev untouched; DeleteDevice is still what clears the handle.
        /// </summary>
        public UInt32 CloseDevice()
        {
            return NativeMethods.SciCam_CloseDevice(m_hDev);
        }

        /// <summary>
        /// Returns the native one-byte result with no status code, so a failed query cannot be told
        /// apart from false.
        /// </summary>
        public bool IsDeviceOpen()
        {
            return NativeMethods.SciCam_IsDeviceOpen(m_hDev);
        }

        public bool IsGrabbing()
        {
            return NativeMethods.SciCam_IsGrabbing(m_hDev);
        }

        /// <summary>
        /// Same lifetime rule as RegisterEventCallback: hold fn for as long as the callback may
        /// fire. autoFree goes to the SDK unchanged.
        /// </summary>
        public UInt32 RegisterPayloadCallBack(fnOnPayloadDelegate fn, IntPtr tag, Boolean autoFree)
        {
            return NativeMethods.SciCam_RegisterPayloadCallBack(m_hDev, fn, tag, autoFree);
        }

        public UInt32 GetGrabStrategy(ref SciCamGrabStrategy pStrategy)
        {
            return NativeMethods.SciCam_GetGrabStrategy(m_hDev, ref pStrategy);
        }

        /// <summary>
        /// Takes one of the three SciCamGrabStrategy values; the wrapper does not check the range.
        /// </summary>
        public UInt32 SetGrabStrategy(SciCamGrabStrategy grabStrategy)
        {
            return NativeMethods.SciCam_SetGrabStrategy(m_hDev, grabStrategy);
        }

        public UInt32 GetGrabTimeout(ref UInt32 pTimeout)
        {
            return NativeMethods.SciCam_GetGrabTimeout(m_hDev, ref pTimeout);
        }

        public UInt32 SetGrabTimeout(UInt32 timeout)
        {
            return NativeMethods.SciCam_SetGrabTimeout(m_hDev, timeout);
        }

        public UInt32 GetGrabBufferCount(ref UInt32 pBufferCount)
        {
            return NativeMethods.SciCam_GetGrabBufferCount(m_hDev, ref pBufferCount);
        }

        public UInt32 SetGrabBufferCount(UInt32 bufferCount)
        {
            return NativeMethods.SciCam_SetGrabBufferCount(m_hDev, bufferCount);
        }

        /// <summary>
        /// The wrapper enforces no order between this, the Set* grab options and Grab; each call
        /// simply forwards m_hDev.
        /// </summary>
        public UInt32 StartGrabbing()
        {
            return NativeMethods.SciCam_StartGrabbing(m_hDev);
        }

        public UInt32 StopGrabbing()
        {
            return NativeMethods.SciCam_StopGrabbing(m_hDev);
        }

        /// <summary>
        /// On success ppayload holds a native payload handle. Read it with the static Payload*
        /// methods, then pass it to FreePayload on this same instance, since FreePayload forwards
        /// this instance's m_hDev.
        /// </summary>
        public UInt32 Grab(ref System.IntPtr ppayload)
        {
            return NativeMethods.SciCam_Grab(m_hDev, ref ppayload);
        }

        /// <summary>
        /// For payload handles from Grab only. Buffers from the ManualFree helpers are AllocHGlobal
        /// memory and go to FreeData instead.
        /// </summary>
        public UInt32 FreePayload(IntPtr payload)
        {
            return NativeMethods.SciCam_FreePayload(m_hDev, payload);
        }

        public UInt32 ClearPayloadBuffer()
        {
            return NativeMethods.SciCam_ClearPayloadBuffer(m_hDev);
        }

        /// <summary>
        /// key is the node name. pVal is overwritten with the current value, limits and step.
        /// </summary>
        public UInt32 GetIntValue(string key, ref SCI_NODE_VAL_INT pVal)
        {
            return NativeMethods.SciCam_GetIntValue(m_hDev, key, ref pVal);
        }

        public UInt32 SetIntValue(string key, Int64 val)
        {
            return NativeMethods.SciCam_SetIntValue(m_hDev, key, val);
        }

        public UInt32 GetFloatValue(string key, ref SCI_NODE_VAL_FLOAT pVal)
        {
            return NativeMethods.SciCam_GetFloatValue(m_hDev, key, ref pVal);
        }

        public UInt32 SetFloatValue(string key, Double val)
        {
            return NativeMethods.SciCam_SetFloatValue(m_hDev, key, val);
        }

        public UInt32 GetBoolValue(string key, ref bool pVal)
        {
            return NativeMethods.SciCam_GetBoolValue(m_hDev, key, ref pVal);
        }

        public UInt32 SetBoolValue(string key, Boolean val)
        {
            return NativeMethods.SciCam_SetBoolValue(m_hDev, key, val);
        }

        /// <summary>
        /// pVal may be a default-constructed struct, since the marshaller supplies the 1024-byte
        /// inline buffer.
        /// </summary>
        public UInt32 GetStringValue(string key, ref SCI_NODE_VAL_STRING pVal)
        {
            return NativeMethods.SciCam_GetStringValue(m_hDev, key, ref pVal);
        }

        public UInt32 SetStringValue(string key, string val)
        {
            return NativeMethods.SciCam_SetStringValue(m_hDev, key, val);
        }

        /// <summary>
        /// Each call moves the whole 16,912-byte struct through the marshaller in both directions,
        /// because the 64-item array is inline.
        /// </summary>
        public UInt32 GetEnumValue(string key, ref SCI_NODE_VAL_ENUM pVal)
        {
            return NativeMethods.SciCam_GetEnumValue(m_hDev, key, ref pVal);
        }

        public UInt32 SetEnumValue(string key, Int64 val)
        {
            return NativeMethods.SciCam_SetEnumValue(m_hDev, key, val);
        }

        /// <summary>
        /// Sets by text rather than by the Int64 item value that SetEnumValue takes.
        /// </summary>
        public UInt32 SetEnumValueByString(string key, string val)
        {
            return NativeMethods.SciCam_SetEnumValueByString(m_hDev, key, val);
        }

        /// <summary>
        /// Carries no value, only the node name.
        /// </summary>
        public UInt32 SetCommandValue(string key)
        {
            return NativeMethods.SciCam_SetCommandValue(m_hDev, key);
        }

        /// <summary>
        /// Uses two calls. First pass nodes as null to get only the count in nodesCount, then pass
        /// an array of at least that many elements along with the count. The array is filled in
        /// place, not replaced, so its length must cover nodesCount as the second native call
        /// leaves it, or the copy loop throws IndexOutOfRangeException. On a non-OK code nodes is
        /// left untouched.
        /// </summary>
        public UInt32 GetNodes(ref SCI_CAM_NODE[] nodes, ref UInt32 nodesCount)
        {
            if (nodes == null)
            {
                return NativeMethods.SciCam_GetNodes(m_hDev, System.IntPtr.Zero, ref nodesCount);
            }

            IntPtr pNodes = IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(SCI_CAM_NODE));
            try
            {
                // size × nodesCount bytes, for example 532 × 200 = 106,400 bytes for 200 nodes.
                // The same nodesCount is handed to the SDK by ref.
                pNodes = Marshal.AllocHGlobal(size * (int)nodesCount);

                uint ret = NativeMethods.SciCam_GetNodes(m_hDev, pNodes, ref nodesCount);
                if (ret == OBVARIX_OK)
                {
                    // Loops to nodesCount as the native call left it, not to nodes.Length.
                    for (int i = 0; i < nodesCount; i++)
                    {
                        // Node i starts at pNodes + 532 × i; the index is widened through ToInt64
                        // so the address arithmetic is 64-bit.
                        IntPtr pNode = new IntPtr(pNodes.ToInt64() + i * size);
                        // PtrToStructure copies both 256-byte strings into managed strings, so the
                        // native buffer can be freed in finally.
                        nodes[i] = (SCI_CAM_NODE)Marshal.PtrToStructure(pNode, typeof(SCI_CAM_NODE));
                    }
                }

                return ret;
            }
            finally
            {
                // 释放非托管内存
                if (pNodes != IntPtr.Zero)
                {
                    // Runs on success, failure or exception, so the buffer never outlives the
                    // call.
                    Marshal.FreeHGlobal(pNodes);
                }
            }
        }

        public UInt32 GetNodeType(string key, ref SciCamNodeType pType)
        {
            return NativeMethods.SciCam_GetNodeType(m_hDev, key, ref pType);
        }

        public UInt32 GetNodeNameSpace(string key, ref SciCamNodeNameSpace pNameSpace)
        {
            return NativeMethods.SciCam_GetNodeNameSpace(m_hDev, key, ref pNameSpace);
        }

        public UInt32 GetNodeVisibility(string key, ref SciCamNodeVisibility pVisibility)
        {
            return NativeMethods.SciCam_GetNodeVisibility(m_hDev, key, ref pVisibility);
        }

        public UInt32 GetNodeAccessMode(string key, ref SciCamNodeAccessMode pAccessMode)
        {
            return NativeMethods.SciCam_GetNodeAccessMode(m_hDev, key, ref pAccessMode);
        }

        /// <summary>
        /// strFileName is handed to the SDK as an ANSI path; the wrapper neither checks the file
        /// nor creates it.
        /// </summary>
        public UInt32 FeatureSave(string strFileName)
        {
            return NativeMethods.SciCam_FeatureSave(m_hDev, strFileName);
        }

        public UInt32 FeatureLoad(string strFileName)
        {
            return NativeMethods.SciCam_FeatureLoad(m_hDev, strFileName);
        }

        public UInt32 GetIntValueEx(SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_INT pVal)
        {
            return NativeMethods.SciCam_GetIntValueEx(m_hDev, xmlType, key, ref pVal);
        }

        public UInt32 SetIntValueEx(SciCamDeviceXmlType xmlType, string key, Int64 val)
        {
            return NativeMethods.SciCam_SetIntValueEx(m_hDev, xmlType, key, val);
        }

        public UInt32 GetFloatValueEx(SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_FLOAT pVal)
        {
            return NativeMethods.SciCam_GetFloatValueEx(m_hDev, xmlType, key, ref pVal);
        }

        public UInt32 SetFloatValueEx(SciCamDeviceXmlType xmlType, string key, Double val)
        {
            return NativeMethods.SciCam_SetFloatValueEx(m_hDev, xmlType, key, val);
        }

        public UInt32 GetBoolValueEx(SciCamDeviceXmlType xmlType, string key, ref bool pVal)
        {
            return NativeMethods.SciCam_GetBoolValueEx(m_hDev, xmlType, key, ref pVal);
        }

        public UInt32 SetBoolValueEx(SciCamDeviceXmlType xmlType, string key, Boolean val)
        {
            return NativeMethods.SciCam_SetBoolValueEx(m_hDev, xmlType, key, val);
        }

        public UInt32 GetStringValueEx(SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_STRING pVal)
        {
            return NativeMethods.SciCam_GetStringValueEx(m_hDev, xmlType, key, ref pVal);
        }

        public UInt32 SetStringValueEx(SciCamDeviceXmlType xmlType, string key, string val)
        {
            return NativeMethods.SciCam_SetStringValueEx(m_hDev, xmlType, key, val);
        }

        public UInt32 GetEnumValueEx(SciCamDeviceXmlType xmlType, string key, ref SCI_NODE_VAL_ENUM pVal)
        {
            return NativeMethods.SciCam_GetEnumValueEx(m_hDev, xmlType, key, ref pVal);
        }

        public UInt32 SetEnumValueEx(SciCamDeviceXmlType xmlType, string key, Int64 val)
        {
            return NativeMethods.SciCam_SetEnumValueEx(m_hDev, xmlType, key, val);
        }

        public UInt32 SetEnumValueByStringEx(SciCamDeviceXmlType xmlType, string key, string val)
        {
            return NativeMethods.SciCam_SetEnumValueByStringEx(m_hDev, xmlType, key, val);
        }

        public UInt32 SetCommandValueEx(SciCamDeviceXmlType xmlType, string key)
        {
            return NativeMethods.SciCam_SetCommandValueEx(m_hDev, xmlType, key);
        }

        /// <summary>
        /// Same two-call pattern and buffer handling as GetNodes, on the node map chosen by
        /// xmlType.
        /// </summary>
        public UInt32 GetNodesEx(SciCamDeviceXmlType xmlType, ref SCI_CAM_NODE[] nodes, ref UInt32 nodesCount)
        {
            if (nodes == null)
            {
                return NativeMethods.SciCam_GetNodesEx(m_hDev, xmlType, System.IntPtr.Zero, ref nodesCount);
            }

            IntPtr pNodes = IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(SCI_CAM_NODE));
            try
            {
                pNodes = Marshal.AllocHGlobal(size * (int)nodesCount);

                uint ret = NativeMethods.SciCam_GetNodesEx(m_hDev, xmlType, pNodes, ref nodesCount);
                if (ret == OBVARIX_OK)
                {
                    for (int i = 0; i < nodesCount; i++)
                    {
                        IntPtr pNode = new IntPtr(pNodes.ToInt64() + i * size);
                        nodes[i] = (SCI_CAM_NODE)Marshal.PtrToStructure(pNode, typeof(SCI_CAM_NODE));
                    }
                }

                return ret;
            }
            finally
            {
                // 释放非托管内存
                if (pNodes != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pNodes);
                }
            }
        }

        public UInt32 GetNodeTypeEx(SciCamDeviceXmlType xmlType, string key, ref SciCamNodeType pType)
        {
            return NativeMethods.SciCam_GetNodeTypeEx(m_hDev, xmlType, key, ref pType);
        }

        public UInt32 GetNodeNameSpaceEx(SciCamDeviceXmlType xmlType, string key, ref SciCamNodeNameSpace pNameSpace)
        {
            return NativeMethods.SciCam_GetNodeNameSpaceEx(m_hDev, xmlType, key, ref pNameSpace);
        }

        public UInt32 GetNodeVisibilityEx(SciCamDeviceXmlType xmlType, string key, ref SciCamNodeVisibility pVisibility)
        {
            return NativeMethods.SciCam_GetNodeVisibilityEx(m_hDev, xmlType, key, ref pVisibility);
        }

        public UInt32 GetNodeAccessModeEx(SciCamDeviceXmlType xmlType, string key, ref SciCamNodeAccessMode pAccessMode)
        {
            return NativeMethods.SciCam_GetNodeAccessModeEx(m_hDev, xmlType, key, ref pAccessMode);
        }

        /// <summary>
        /// Like FeatureSave, but on the node map chosen by xmlType rather than the default one.
        /// </summary>
        public UInt32 FeatureSaveEx(SciCamDeviceXmlType xmlType, string strFileName)
        {
            return NativeMethods.SciCam_FeatureSaveEx(m_hDev, xmlType, strFileName);
        }

        public UInt32 FeatureLoadEx(SciCamDeviceXmlType xmlType, string strFileName)
        {
            return NativeMethods.SciCam_FeatureLoadEx(m_hDev, xmlType, strFileName);
        }

        /// <summary>
        /// Kept apart from OpenDevice and CloseDevice, with its own query in CL_IsCamOpen, just as
        /// SCI_DEVICE_CL_INFO carries separate card and camera status.
        /// </summary>
        public UInt32 CL_OpenCam()
        {
            return NativeMethods.SciCam_CL_OpenCam(m_hDev);
        }

        public UInt32 CL_CloseCam()
        {
            return NativeMethods.SciCam_CL_CloseCam(m_hDev);
        }

        public bool CL_IsCamOpen()
        {
            return NativeMethods.SciCam_CL_IsCamOpen(m_hDev);
        }

        public UInt32 LP3D_SetGrabType(SciCamLp3dGrabMode mode)
        {
            return NativeMethods.SciCam_LP3D_SetGrabType(m_hDev, mode);
        }

        /// <summary>
        /// Recording goes StartRecord with frame size, pixel type, rate, quality, format and path,
        /// then InputOneFrame per payload, then StopReCord. The wrapper checks none of this order.
        /// </summary>
        public UInt32 StartRecord(SCI_RECORD_INFO recoredInfo)
        {
            return NativeMethods.SciCam_StartRecord(m_hDev, recoredInfo);
        }

        /// <summary>
        /// payload is a handle of the kind Grab writes.
        /// </summary>
        public UInt32 InputOneFrame(IntPtr payload)
        {
            return NativeMethods.SciCam_InputOneFrame(m_hDev, payload);
        }

        public UInt32 StopReCord()
        {
            return NativeMethods.SciCam_StopRecord(m_hDev);
        }

        // 事件类型
        public const int SCI_CAM_EVENT_OFFLINE = 1001;
        /// <summary>
        /// These are int while SCI_CAM_EVENT.id is UInt64. evt.id == SCI_CAM_EVENT_OFFLINE still
        /// compiles, because a positive int constant converts implicitly to ulong.
        /// </summary>
        public const int SCI_CAM_EVENT_FRAME_SKIP = 5001;

        //事件消息回调
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_EVENT
        {
            /// <summary>
            /// data and len describe native bytes that this wrapper never copies.
            /// Marshal.Copy(evt.data, buffer, 0, (int)evt.len) turns them into a managed array.
            /// </summary>
            public UInt64 id;			//< 事件ID
            public UInt64 tick;		    //< 事件上报时间戳
            public IntPtr data;              //< 事件消息数据
            public UInt64 len;			//< 事件消息长度
        };

        /// <summary>
        ///  byte数组转结构体
        /// </summary>
        /// <param name="bytes">byte数组</param>
        /// <param name="type">结构体类型</param>
        public static object ByteToStruct(byte[] bytes, Type type)
        {
            // size is the marshalled size, not the managed one: for SCI_DEVICE_GIGE_INFO it is 480
            // bytes however C# lays out its chars and strings.
            int size = Marshal.SizeOf(type);
            // Input shorter than the marshalled size returns null rather than reading past the
            // array. Longer input is allowed, and bytes past size are ignored, as when the
            // 2048-byte union is read as 480.
            if (size > bytes.Length)
            {
                return null;
            }

            IntPtr ptr = Marshal.AllocHGlobal(size);

            // Always copies from index 0, so the struct is read from the start of the array.
            Marshal.Copy(bytes, 0, ptr, size);

            // PtrToStructure builds a managed copy, strings included, so the temporary buffer can
            // be freed next.
            object obj = Marshal.PtrToStructure(ptr, type);
            Marshal.FreeHGlobal(ptr);
            return obj;

        }

        /// <summary>
        /// 结构体转byte数组
        /// </summary>
        public static byte[] StructToByte(Object obj)
        {
            // The reverse of ByteToStruct. The byte count is the marshalled size, so a
            // SCI_DEVICE_GIGE_INFO comes out as 480 bytes and can be fed back through
            // ByteToStruct.
            int size = Marshal.SizeOf(obj);
            byte[] bytes = new byte[size];

            IntPtr ptr = Marshal.AllocHGlobal(size);
            // fDeleteOld is false because ptr is fresh, uninitialized memory with nothing in it to
            // release.
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, bytes, 0, size);
            Marshal.FreeHGlobal(ptr);
            return bytes;
        }

        /// <summary>
        /// m_hDev already starts as IntPtr.Zero from its initializer; the instance holds no device
        /// until CreateDevice succeeds.
        /// </summary>
        public SciCam()
        {
            m_hDev = IntPtr.Zero;
        }

        /// <summary>
        /// Static because it needs only the payload handle; no Payload* method below takes a device
        /// handle.
        /// </summary>
        static public UInt32 PayloadGetAttribute(IntPtr payload, ref SCI_CAM_PAYLOAD_ATTRIBUTE pAttr)
        {
            return NativeMethods.SciCam_Payload_GetAttribute(payload, ref pAttr);
        }

        static public UInt32 PayloadGetAttributeEx(IntPtr payload, ref SCI_CAM_PAYLOAD_ATTRIBUTE_EX pAttr)
        {
            return NativeMethods.SciCam_Payload_GetAttributeEx(payload, ref pAttr);
        }

        /// <summary>
        /// pImg receives a native image pointer, which PayloadToBitmap passes as srcImg to the
        /// converter.
        /// </summary>
        static public UInt32 PayloadGetImage(IntPtr payload, ref IntPtr pImg)
        {
            return NativeMethods.SciCam_Payload_GetImage(payload, ref pImg);
        }

        /// <summary>
        /// The bitmap is assigned only when a conversion succeeds. If building it then throws, the
        /// reference is set to null and SCI_ERR_CAMERA_IMAGE_CREATE_FAILED is returned. On other
        /// paths the caller's reference keeps its previous value and the error is returned.
        /// </summary>
        static public UInt32 PayloadToBitmap(IntPtr payload, ref System.Drawing.Bitmap bitmapImg)
        {
            SCI_CAM_PAYLOAD_ATTRIBUTE pAttr = new SCI_CAM_PAYLOAD_ATTRIBUTE();
            // The attribute supplies completeness, mode, pixel type and size. A failure here
            // returns the SDK code with bitmapImg untouched.
            UInt32 u32Ret = PayloadGetAttribute(payload, ref pAttr);
            if (u32Ret != OBVARIX_OK)
            {
                return u32Ret;
            }

            Boolean isComplete = pAttr.isComplete;
            SciCamPayloadMode payloadMode = pAttr.payloadMode;
            SciCamPixelType pixelType = pAttr.imgAttr.pixelType;
            UInt64 u64Width = pAttr.imgAttr.width;
            UInt64 u64Height = pAttr.imgAttr.height;

            // Incomplete frames and every non-2D mode (LP3D, ACC, unknown) are refused before any
            // image pointer is fetched.
            if (isComplete == false || payloadMode != SciCamPayloadMode.SciCam_PayloadMode_2D)
            {
                return SCI_ERR_CAMERA_UNKNOW;
            }

            IntPtr pImage = IntPtr.Zero;
            // pImage is the source for both converter calls below.
            u32Ret = NativeMethods.SciCam_Payload_GetImage(payload, ref pImage);
            if (u32Ret != OBVARIX_OK)
            {
                return u32Ret;
            }

            // dstSize starts at 0 and receives the byte count from the size query.
            long dstSize = 0;
            switch (pixelType)
            {
                // Every mono pixel type becomes an 8-bit gray bitmap. Types wider than 8 bits,
                // such as Mono12, are brought down to Mono8 by the converter, not by this code.
                case SciCamPixelType.Mono1p:
                case SciCamPixelType.Mono2p:
                case SciCamPixelType.Mono4p:
                case SciCamPixelType.Mono8s:
                case SciCamPixelType.Mono8:
                case SciCamPixelType.Mono10:
                case SciCamPixelType.Mono10p:
                case SciCamPixelType.Mono12:
                case SciCamPixelType.Mono12p:
                case SciCamPixelType.Mono14:
                case SciCamPixelType.Mono16:
                case SciCamPixelType.Mono10Packed:
                case SciCamPixelType.Mono12Packed:
                case SciCamPixelType.Mono14p:
                    {
                        // First pass: IntPtr.Zero as destination only asks for the size. If it
                        // fails, break skips the allocation, and the code is returned with
                        // bitmapImg untouched.
                        u32Ret = PayloadConvertImage(ref pAttr.imgAttr, pImage, SciCamPixelType.Mono8, IntPtr.Zero, ref dstSize, true);
                        if (OBVARIX_OK != u32Ret)
                        {
                            break;
                        }

                        // The row loop below reads width × height bytes from this buffer, for
                        // example 640 × 480 = 307,200 for a VGA frame.
                        IntPtr pDstData = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dstSize);
                        try
                        {
                            // Second pass writes into the buffer. zoom is true in both passes, so
                            // the size asked for and the data written agree.
                            u32Ret = PayloadConvertImage(ref pAttr.imgAttr, pImage, SciCamPixelType.Mono8, pDstData, ref dstSize, true);
                            if (OBVARIX_OK == u32Ret)
                            {
                                // The converted bytes are first copied to a managed array, because
                                // the row copies below take a managed source.
                                byte[] bgRaw = new byte[dstSize];
                                System.Runtime.InteropServices.Marshal.Copy(pDstData, bgRaw, 0, (int)dstSize); //将Unsafe里面的数据复制到前台分配的内存
                                // Width and height come from the payload attribute as UInt64 and
                                // are cast to int for System.Drawing.
                                bitmapImg = new System.Drawing.Bitmap((int)u64Width, (int)u64Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                                System.Drawing.Imaging.BitmapData bmpData = bitmapImg.LockBits(new System.Drawing.Rectangle(0, 0, (int)u64Width, (int)u64Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                                // Bitmap rows are padded to bmpData.Stride bytes, so each row is copied on its own.
                                for (int y = 0; y < (int)u64Height; y++)
                                {
                                    // Source rows are packed at width bytes, while destination
                                    // rows start every Stride bytes. Width 1001 gives Stride 1004,
                                    // so row 2 is read from offset 2002 and written at Scan0 +
                                    // 2008.
                                    System.Runtime.InteropServices.Marshal.Copy(bgRaw, y * (int)u64Width, bmpData.Scan0 + y * bmpData.Stride, (int)u64Width);
                                }
                                bitmapImg.UnlockBits(bmpData);

                                // Format8bppIndexed stores palette indices, so a gray ramp is
                                // installed; index 200 then shows as RGB (200, 200, 200).
                                System.Drawing.Imaging.ColorPalette palette = bitmapImg.Palette;
                                for (int i = 0; i < 256; i++)
                                {
                                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                                }
                                // Palette returns a copy, so the edited palette must be assigned
                                // back to take effect.
                                bitmapImg.Palette = palette;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while building the bitmap lands here, including a
                            // converted buffer shorter than the row copies need.
                            bitmapImg = null;
                            u32Ret = SCI_ERR_CAMERA_IMAGE_CREATE_FAILED;
                        }
                        finally
                        {
                            // Runs on every path after the allocation, so the native buffer is
                            // released before returning.
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pDstData);
                        }
                    }
                    break;
                // Every other pixel type (Bayer, RGB, YUV and the rest) is converted to RGB8 and
                // shown as a 24-bit bitmap. A type the converter cannot handle fails at the size
                // query, and its code is returned.
                default:
                    {
                        u32Ret = PayloadConvertImage(ref pAttr.imgAttr, pImage, SciCamPixelType.RGB8, IntPtr.Zero, ref dstSize, true);
                        if (OBVARIX_OK != u32Ret)
                        {
                            break;
                        }

                        IntPtr pDstData = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dstSize);
                        try
                        {
                            // zoom is again true in both passes, so the size and the data agree.
                            u32Ret = PayloadConvertImage(ref pAttr.imgAttr, pImage, SciCamPixelType.RGB8, pDstData, ref dstSize, true);
                            if (OBVARIX_OK == u32Ret)
                            {
                                byte[] bgRaw = new byte[dstSize];
                                System.Runtime.InteropServices.Marshal.Copy(pDstData, bgRaw, 0, (int)dstSize); //将Unsafe里面的数据复制到前台分配的内存
                                bitmapImg = new System.Drawing.Bitmap((int)u64Width, (int)u64Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                System.Drawing.Imaging.BitmapData bmpData = bitmapImg.LockBits(new System.Drawing.Rectangle(0, 0, (int)u64Width, (int)u64Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                                // RGB8 puts red first, while a Format24bppRgb bitmap keeps each pixel blue first.
                                for (int i = 0; i + 2 < bgRaw.Length; i += 3)
                                {
                                    // Swaps bytes 0 and 2 of each triple, so [10, 20, 30] becomes
                                    // [30, 20, 10]. The i + 2 bound stops before any trailing
                                    // partial triple.
                                    byte red = bgRaw[i];
                                    bgRaw[i] = bgRaw[i + 2];
                                    bgRaw[i + 2] = red;
                                }
                                // Rows are padded to bmpData.Stride bytes, as in the mono branch.
                                for (int y = 0; y < (int)u64Height; y++)
                                {
                                    // Each source row is width × 3 bytes; width 1001 gives 3003
                                    // bytes, written into rows whose Stride is 3004.
                                    System.Runtime.InteropServices.Marshal.Copy(bgRaw, y * (int)u64Width * 3, bmpData.Scan0 + y * bmpData.Stride, (int)u64Width * 3);
                                }
                                bitmapImg.UnlockBits(bmpData);
                            }
                        }
                        catch (Exception)
                        {
                            bitmapImg = null;
                            u32Ret = SCI_ERR_CAMERA_IMAGE_CREATE_FAILED;
                        }
                        finally
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pDstData);
                        }
                    }
                    break;
            }

            return u32Ret;
        }

        /// <summary>
        /// Each call marshals the full list back, 8 + 256 × 24 = 6,152 bytes, whatever count is.
        /// </summary>
        static public UInt32 PayloadGetChunkList(IntPtr payload, ref SCI_CAM_CHUNK_LIST pChunkList)
        {
            return NativeMethods.SciCam_Payload_GetChunkList(payload, ref pChunkList);
        }

        /// <summary>
        /// An IntPtr.Zero dstImg asks only for the size in dstImgSize; a real buffer of at least
        /// that many bytes receives the converted image. imgAttr goes by ref, as the native
        /// signature requires.
        /// </summary>
        static public UInt32 PayloadConvertImage(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType,
                IntPtr dstImg, ref long dstImgSize, Boolean zoom)
        {
            return NativeMethods.SciCam_Payload_ConvertImage(ref imgAttr, srcImg, outType,
                dstImg, ref dstImgSize, zoom);
        }

        /// <summary>
        /// Same contract plus algorithmType; PayloadGetConvertImageSizeEx passes 0 for it.
        /// </summary>
        static public UInt32 PayloadConvertImageEx(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType,
                IntPtr dstImg, ref long dstImgSize, Boolean zoom, int algorithmType)
        {
            return NativeMethods.SciCam_Payload_ConvertImageEx(ref imgAttr, srcImg, outType,
                dstImg, ref dstImgSize, zoom, algorithmType);
        }

        /// <summary>
        /// The status code is dropped, and the result is just dstImgSize after the call, starting
        /// from 0. zoom is fixed at true, so pass true to the real conversion for the sizes to
        /// match.
        /// </summary>
        static public long PayloadGetConvertImageSize(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType)
        {
            long dstImgSize = 0;
            NativeMethods.SciCam_Payload_ConvertImage(ref imgAttr, srcImg, outType, IntPtr.Zero, ref dstImgSize, true);

            return dstImgSize;
        }

        /// <summary>
        /// Queries with algorithmType 0 and zoom true only.
        /// </summary>
        static public long PayloadGetConvertImageSizeEx(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType)
        {
            long dstImgSize = 0;
            NativeMethods.SciCam_Payload_ConvertImageEx(ref imgAttr, srcImg, outType, IntPtr.Zero, ref dstImgSize, true, 0);

            return dstImgSize;
        }

        /// <summary>
        /// Returns a buffer the caller owns and must release with FreeData. IntPtr.Zero means the
        /// size query failed, reported 0 bytes, or the conversion failed; in the last case the
        /// buffer is already freed. The byte count is not returned, so get it from
        /// PayloadGetConvertImageSize, which also uses zoom true.
        /// </summary>
        static public IntPtr PayloadConvertImageManualFree(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType, Boolean zoom)
        {
            long dstImgSize = 0;
            if(NativeMethods.SciCam_Payload_ConvertImage(ref imgAttr, srcImg, outType, IntPtr.Zero, ref dstImgSize, zoom) != OBVARIX_OK || dstImgSize == 0)
            {
                return IntPtr.Zero;
            }

            IntPtr dstImg = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dstImgSize);
            if (NativeMethods.SciCam_Payload_ConvertImage(ref imgAttr, srcImg, outType, dstImg, ref dstImgSize, zoom) != OBVARIX_OK)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(dstImg);
                return IntPtr.Zero;
            }
            return dstImg;
        }

        /// <summary>
        /// Same as the overload above, but through the Ex converter with algorithmType; ownership
        /// and failure rules are identical.
        /// </summary>
        static public IntPtr PayloadConvertImageManualFree(ref SCI_CAM_IMAGE_ATTRIBUTE imgAttr, IntPtr srcImg, SciCamPixelType outType, Boolean zoom, Int32 algorithmType)
        {
            long dstImgSize = 0;
            if (NativeMethods.SciCam_Payload_ConvertImageEx(ref imgAttr, srcImg, outType, IntPtr.Zero, ref dstImgSize, zoom,algorithmType) != OBVARIX_OK || dstImgSize == 0)
            {
                return IntPtr.Zero;
            }

            IntPtr dstImg = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dstImgSize);
            if (NativeMethods.SciCam_Payload_ConvertImageEx(ref imgAttr, srcImg, outType, dstImg, ref dstImgSize, zoom, algorithmType) != OBVARIX_OK)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(dstImg);
                return IntPtr.Zero;
            }
            return dstImg;
        }

        /// <summary>
        /// img, width and height describe a raw buffer of pixelType, such as one from
        /// PayloadConvertImageManualFree. The path goes to the SDK as an ANSI string.
        /// </summary>
        static public uint PayloadSaveImage(string filePath, SciCamPixelType pixelType, IntPtr img, long width, long height)
        {
            return NativeMethods.SciCam_Payload_SaveImage(filePath, pixelType, img, width, height);
        }

        static public uint PayloadLP3DGetMeta(IntPtr payload, ref SCI_CAM_LP3D_META pMeta)
        {
            return NativeMethods.SciCam_Payload_LP3D_GetMeta(payload, ref pMeta);
        }

        static public uint PayloadLP3DGetImage(IntPtr payload, ref IntPtr pImage)
        {
            return NativeMethods.SciCam_Payload_LP3D_GetImage(payload, ref pImage);
        }

        /// <summary>
        /// This count is what the ManualFree helpers below use to size their buffers.
        /// </summary>
        static public uint PayloadLP3DGetPointCounts(IntPtr payload, ref Int64 pointCount)
        {
            return NativeMethods.SciCam_Payload_LP3D_GetPointCounts(payload, ref pointCount);
        }

        /// <summary>
        /// pContour must already hold room for the contour, and invalidValue is a pointer to a
        /// native cell; PayloadLP3DGetContourManualFree shows how both are prepared.
        /// </summary>
        static public uint PayloadLP3DGetContour(IntPtr payload, SciCamPayloadDataType dataType, IntPtr pContour, IntPtr invalidValue)
        {
            return NativeMethods.SciCam_Payload_LP3D_GetContour(payload, dataType, pContour, invalidValue);
        }

        /// <summary>
        /// The caller owns the returned buffer and frees it with FreeData. Only INT (4 bytes per
        /// point) and USHORT (2 bytes) are handled; any other dataType, a failed count query or a
        /// failed contour call returns IntPtr.Zero. For 2000 points INT allocates 8000 bytes and
        /// USHORT 4000.
        /// </summary>
        static public IntPtr PayloadLP3DGetContourManualFree(IntPtr payload, SciCamPayloadDataType dataType, int invalidValue)
        {
            Int64 pointCount = 0;
            if (NativeMethods.SciCam_Payload_LP3D_GetPointCounts(payload, ref pointCount) != OBVARIX_OK)
            {
                return IntPtr.Zero;
            }

            // The invalid value gets its own four-byte native cell because the SDK takes it by
            // pointer. The cell is freed on every path past this line.
            IntPtr pInvalidVal = System.Runtime.InteropServices.Marshal.AllocHGlobal(4);
            // Written as a 32-bit int whatever dataType is.
            System.Runtime.InteropServices.Marshal.WriteInt32(pInvalidVal, invalidValue);

            if (dataType == SciCamPayloadDataType.SciCam_Payload_DataType_INT)
            {
                IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)pointCount * 4);
                if (NativeMethods.SciCam_Payload_LP3D_GetContour(payload, dataType, intPtr, pInvalidVal) == OBVARIX_OK)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pInvalidVal);
                    return intPtr;
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtr);
            }
            else if (dataType == SciCamPayloadDataType.SciCam_Payload_DataType_USHORT)
            {
                IntPtr shortPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)pointCount * 2);
                if (NativeMethods.SciCam_Payload_LP3D_GetContour(payload, dataType, shortPtr, pInvalidVal) == OBVARIX_OK)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pInvalidVal);
                    return shortPtr;
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal(shortPtr);
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(pInvalidVal);
            return IntPtr.Zero;
        }

        static public uint PayloadLP3DGetGray(IntPtr payload, IntPtr pGray)
        {
            return NativeMethods.SciCam_Payload_LP3D_GetGray(payload, pGray);
        }

        /// <summary>
        /// One byte per point, so 2000 points allocate 2000 bytes. The caller frees the result with
        /// FreeData; IntPtr.Zero means the count or gray query failed.
        /// </summary>
        static public IntPtr PayloadLP3DGetGrayManualFree(IntPtr payload)
        {
            Int64 pointCount = 0;
            if (NativeMethods.SciCam_Payload_LP3D_GetPointCounts(payload, ref pointCount) != OBVARIX_OK)
            {
                return IntPtr.Zero;
            }

            IntPtr charPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)pointCount);
            
            if (NativeMethods.SciCam_Payload_LP3D_GetGray(payload, charPtr) == OBVARIX_OK)
            {
                return charPtr;
            }

            System.Runtime.InteropServices.Marshal.FreeHGlobal(charPtr);
            return IntPtr.Zero;
        }

        /// <summary>
        /// For buffers from the ManualFree helpers, which come from AllocHGlobal; payload handles
        /// go to FreePayload instead. IntPtr.Zero is accepted, since FreeHGlobal does nothing for
        /// it.
        /// </summary>
        static public void FreeData(IntPtr pData)
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
        }

        static public uint PayloadSL3DGetMeta(IntPtr payload, ref SCI_CAM_SL3D_META pMeta)
        {
            return NativeMethods.SciCam_Payload_SL3D_GetMeta(payload, ref pMeta);
        }

        /// <summary>
        /// tgDataType picks which image of a structured-light payload to read, for example the 3D
        /// height map or the left 2D view. pData.data then points at native data that this wrapper
        /// never frees.
        /// </summary>
        static public uint PayloadSL3DGetData(IntPtr payload, SciCamPayloadSL3DTargetDataType tgDataType, ref SCI_CAM_SL3D_DATA pData)
        {
            return NativeMethods.SciCam_Payload_SL3D_GetData(payload, tgDataType, ref pData);
        }

        // 计数统计相机
        // 计数统计相机blob数据结构
        [StructLayout(LayoutKind.Sequential)]
        public struct SCI_CAM_ACC_BLOB_META
        {
            /// <summary>
            /// blobCount always marshals as 256 uints, which per the field comment covers gray
            /// levels 0 to 255.
            /// </summary>
            public uint grayCount; //灰度直方信息长度
            public uint lineCount; //blob数量信息长度
            public uint blobNumber; //blob满足面积条件个数
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] blobCount; //blob数量信息(在当前帧置灰情况下blobCount[i]对应灰度为i的二值图blob数量)
        }
    }


}
