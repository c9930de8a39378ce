/*
 * Stand-in for the native camera SDK (SciCamSDK.dll), which can't be had here: it drives camera
 * devices. Built as libSciCamSDK.so, it simulates a few cameras so that the wrapper
 * (002_ObvaRixNet) and the demo (001_BaseDemo) run through it. Every answer is computed from the
 * simulated cameras' state and the caller's input. Image files and JPEG frames are encoded by
 * FreeImage; recordings are Motion-JPEG AVI files.
 */
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <FreeImage.h>

#define API __attribute__((visibility("default")))

/* error codes, as the wrapper's SCI_ERR_CAMERA_* constants */
#define OK                       0u
#define E_INCORRECT_INIT_OBJECT  100100001u
#define E_PARAM_INVALID          100100002u
#define E_FUNCTION_CONFLICT      100100006u
#define E_MODIFY_IP_FAILED       100100007u
#define E_NOT_FOUND              100100011u
#define E_NOT_SUPPORT            100100015u
#define E_NOT_OPEN               100100016u
#define E_ALLREADY_OPEN          100100017u
#define E_OCCUPANCY              100100018u
#define E_NOT_GRABBING           100100021u
#define E_ALREADY_GRABBING       100100022u
#define E_GRAB_TIMEOUT           100100024u
#define E_SOFTWARE_TRIGGER       100100026u
#define E_FILE_OPEN_FAILED       100100034u
#define E_NODE_XML_TYPE          100100040u
#define E_NODE_NAME_INVALID      100100041u
#define E_NODE_WRITE_FORBIDDEN   100100043u
#define E_NODE_TYPE_UNMATCH      100100045u
#define E_NODE_VALUE             100100046u
#define E_IMAGE_CREATE_FAILED    100100051u
#define E_IMAGE_TYPE_NOT_SUPPORT 100100052u
#define E_IMAGE_FORMAT           100100055u
#define E_MEMORY_ALLOCATION      100100070u
#define E_INSUFFICIENT_MEMORY    100100073u

#define SDK_VERSION 0x00010000u /* 1.0.0 of this stand-in */

/* transports, device types, pixel types and payload modes, as the wrapper's enums */
#define TL_GIGE 0x1
#define TL_USB3 0x2
#define TL_CL 0x4
#define TL_CXP 0x8
#define TL_CL_CAM_ONLY 0x8000
#define DEV_UNKNOWN 0
#define DEV_2D 2
#define DEV_3DLP 3
#define DEV_3DSL 4
#define PIX_MONO8 0x01080001
#define PIX_MONO12 0x01100005
#define PIX_BAYERRG8 0x01080009
#define PIX_RGB8 0x02180014
#define PIX_COORD3D_C16 0x011000B8
#define PIX_COORD3D_C32F 0x012000BF
#define MODE_UNKNOWN 0
#define MODE_2D 1
#define MODE_LP3D_IMAGE 11
#define MODE_LP3D_CONTOUR 12
#define MODE_LP3D_BATCH 13
#define EVENT_FRAME_SKIP 5001

/* ids of the chunks a frame carries while ChunkModeActive is set */
#define CHUNK_ID_EXPOSURE_TIME 0x00A10001u
#define CHUNK_ID_GAIN 0x00A10002u
#define CHUNK_ID_TIMESTAMP 0x00A10003u

/* ---- structures, laid out as the wrapper's StructLayouts ---- */
typedef struct {
    char status;
    char name[64], manufactureName[32], modelName[32], version[32], userDefineName[16], serialNumber[16];
    uint8_t mac[6];
    uint32_t ip, mask, gateway, adapterIp, adapterMask;
    char adapterName[260];
} GIGE_INFO;
typedef struct {
    char status;
    char name[64], manufactureName[64], modelName[64], version[64], userDefineName[64], serialNumber[64];
    char guid[64], U3VVersion[64], GenCPVersion[64];
} USB3_INFO;
typedef struct {
    char cardStatus;
    char cardName[64], cardManufacture[64], cardModel[64], cardVersion[64], cardUserDefineName[64], cardSerialNumber[64];
    char cameraStatus, cameraType;
    uint32_t cameraBaud;
    char cameraManufacture[64], cameraFamily[64], cameraModel[64], cameraVersion[64], cameraSerialNumber[64];
    char cameraSerialPort[64], cameraProtocol[256];
} CL_INFO;
typedef struct {
    int32_t tlType, devType;
    uint8_t reserve[256];
    uint8_t info[2048];
} DEVICE_INFO;
typedef struct {
    uint32_t count;
    DEVICE_INFO dev[256];
} DEVICE_INFO_LIST;
typedef struct { int64_t nVal, nMax, nMin, nInc; } NODE_VAL_INT;
typedef struct { double dVal, dMax, dMin, dInc; } NODE_VAL_FLOAT;
typedef struct { char val[1024]; } NODE_VAL_STRING;
typedef struct { int64_t val; char desc[256]; } NODE_VAL_ENUM_ITEM;
typedef struct { int64_t nVal; uint32_t itemCount; NODE_VAL_ENUM_ITEM items[64]; } NODE_VAL_ENUM;
typedef struct {
    int32_t type, nameSpace, visibility, accessMode, level;
    char name[256], desc[256];
} CAM_NODE;
typedef struct {
    uint64_t width, height, offsetX, offsetY, paddingX, paddingY;
    int32_t pixelType;
    uint8_t reserve[32];
} IMAGE_ATTRIBUTE;
typedef struct {
    uint64_t frameID;
    uint8_t isComplete, hasChunk;
    uint64_t timeStamp;
    int32_t payloadMode;
    IMAGE_ATTRIBUTE imgAttr;
    uint8_t reserve[64];
} PAYLOAD_ATTRIBUTE;
typedef struct {
    uint64_t frameID;
    uint8_t isComplete, hasChunk;
    int32_t payloadMode;
    uint64_t width, height, offsetX, offsetY, paddingX, paddingY;
    int32_t pixelType;
    uint32_t timeStamp, counter, framecounter;
    float exposure, gain;
    uint64_t lostPacketCount, requestResendPacketCount, resendPacketCount;
    uint8_t reserve[64];
} PAYLOAD_ATTRIBUTE_EX;
typedef struct { uint64_t id, len; void *data; } CAM_CHUNK;
typedef struct { uint32_t count; CAM_CHUNK chunk[256]; } CAM_CHUNK_LIST;
typedef struct {
    int32_t pixelType;
    uint32_t width, height;
    float frameRate;
    uint32_t quality;
    int32_t formatType;
    const char *strFilePath;
} RECORD_INFO;
typedef struct {
    uint16_t version;
    uint64_t frameId;
    uint32_t index;
    uint8_t finished, depthBit;
    uint16_t pointCount;
} LP3D_META;
typedef struct {
    double minValue, maxValue, resolutionX, resolutionY, resolutionZ, offsetX, offsetY, offsetZ;
    uint8_t modelType;
    uint8_t reserve[63];
} SL3D_3DDATA_INFO;
typedef struct {
    int32_t deviceType, imageType;
    uint8_t imageNum, calculated;
    int32_t pixelFormat;
    uint32_t width, height, step;
    uint16_t channel;
    int32_t dataType;
    SL3D_3DDATA_INFO RangeImageInfo;
    void *data;
} SL3D_DATA;
typedef struct {
    int32_t deviceType;
    int16_t version;
    uint32_t frameId;
    uint8_t finished;
    uint8_t reserve[15];
} SL3D_META;
typedef struct { uint64_t id, tick; void *data; uint64_t len; } CAM_EVENT;

_Static_assert(sizeof(GIGE_INFO) == 480, "gige info");
_Static_assert(sizeof(USB3_INFO) == 577, "usb3 info");
_Static_assert(sizeof(CL_INFO) == 1032, "cl info");
_Static_assert(sizeof(DEVICE_INFO) == 2312, "device info");
_Static_assert(sizeof(DEVICE_INFO_LIST) == 591876, "device info list");
_Static_assert(sizeof(NODE_VAL_ENUM) == 16912, "enum value");
_Static_assert(sizeof(CAM_NODE) == 532, "node");
_Static_assert(sizeof(PAYLOAD_ATTRIBUTE) == 184, "payload attribute");
_Static_assert(sizeof(PAYLOAD_ATTRIBUTE_EX) == 176, "payload attribute ex");
_Static_assert(sizeof(LP3D_META) == 24, "lp3d meta");
_Static_assert(sizeof(SL3D_DATA) == 176, "sl3d data");
_Static_assert(sizeof(SL3D_META) == 28, "sl3d meta");

typedef void (*EventCallback)(CAM_EVENT *evt, void *tag);
typedef void (*PayloadCallback)(void *payload, void *tag);

/* ---- node maps ---- */
enum { T_UNKNOWN, T_BOOL, T_INT, T_FLOAT, T_ENUM, T_CMD, T_STRING };
enum { XML_CAMERA, XML_CARD, XML_TL, XML_IF, XML_DS, XML_COUNT };
enum { NS_CUSTOM, NS_STANDARD };
enum { VIS_BEGINNER, VIS_EXPERT, VIS_GURU };
enum { ACC_WO = 2, ACC_RO = 3, ACC_RW = 4 };
#define F_RO 1   /* read-only */
#define F_LOCK 2 /* write-forbidden while grabbing */

typedef struct { int64_t val; const char *desc; } EnumItem;
typedef struct {
    const char *name;
    int type, flags, vis, level;
    const char *desc;
    int64_t imin, imax, iinc;
    double fmin, fmax;
    const EnumItem *items;
    int nitems;
} NodeDef;

static const EnumItem PIXEL_FORMATS[] = {
    {PIX_MONO8, "Mono8"}, {PIX_MONO12, "Mono12"}, {PIX_BAYERRG8, "BayerRG8"}, {PIX_RGB8, "RGB8"}};
static const EnumItem OFF_ON[] = {{0, "Off"}, {1, "On"}};
static const EnumItem TRIGGER_SOURCES[] = {{0, "Software"}, {1, "Line0"}};

enum {
    N_WIDTH, N_HEIGHT, N_PIXEL_FORMAT, N_TRIGGER_MODE, N_TRIGGER_SOURCE, N_TRIGGER_SOFTWARE,
    N_EXPOSURE, N_GAIN, N_FR_ENABLE, N_FR, N_RESULTING_FR, N_CHUNK_MODE,
    N_VENDOR, N_MODEL, N_SERIAL, N_USER_ID, N_CAMERA_COUNT
};
static const NodeDef CAMERA_NODES[N_CAMERA_COUNT] = {
    {"Width", T_INT, F_LOCK, VIS_BEGINNER, 2, "Width of the image in pixels", 64, 640, 2},
    {"Height", T_INT, F_LOCK, VIS_BEGINNER, 2, "Height of the image in pixels", 64, 480, 2},
    {"PixelFormat", T_ENUM, F_LOCK, VIS_BEGINNER, 2, "Format of the pixels", 0, 0, 0, 0, 0, PIXEL_FORMATS, 4},
    {"TriggerMode", T_ENUM, 0, VIS_BEGINNER, 2, "Whether frames wait for a trigger", 0, 0, 0, 0, 0, OFF_ON, 2},
    {"TriggerSource", T_ENUM, 0, VIS_BEGINNER, 2, "Where the trigger comes from", 0, 0, 0, 0, 0, TRIGGER_SOURCES, 2},
    {"TriggerSoftware", T_CMD, 0, VIS_BEGINNER, 2, "Issues one software trigger"},
    {"ExposureTime", T_FLOAT, 0, VIS_BEGINNER, 2, "Exposure time in microseconds", 0, 0, 0, 20, 1000000},
    {"Gain", T_FLOAT, 0, VIS_BEGINNER, 2, "Gain in dB", 0, 0, 0, 0, 24},
    {"AcquisitionFrameRateEnable", T_BOOL, 0, VIS_EXPERT, 2, "Limits the frame rate to AcquisitionFrameRate"},
    {"AcquisitionFrameRate", T_FLOAT, 0, VIS_EXPERT, 2, "Frame rate limit in Hz", 0, 0, 0, 1, 30},
    {"ResultingFrameRate", T_FLOAT, F_RO, VIS_EXPERT, 2, "Rate frames are made at, in Hz", 0, 0, 0, 0, 30},
    {"ChunkModeActive", T_BOOL, 0, VIS_EXPERT, 2, "Appends exposure, gain and timestamp chunks to frames"},
    {"DeviceVendorName", T_STRING, F_RO, VIS_BEGINNER, 1, "Vendor of the camera"},
    {"DeviceModelName", T_STRING, F_RO, VIS_BEGINNER, 1, "Model of the camera"},
    {"DeviceSerialNumber", T_STRING, F_RO, VIS_BEGINNER, 1, "Serial number of the camera"},
    {"DeviceUserID", T_STRING, 0, VIS_BEGINNER, 1, "User-defined name, up to 15 characters", 0, 15},
};
static const NodeDef CARD_NODES[] = {
    {"InterfaceID", T_STRING, F_RO, VIS_BEGINNER, 1, "Frame grabber and port"},
    {"InterfaceType", T_STRING, F_RO, VIS_BEGINNER, 1, "Transport of the frame grabber"},
};
static const NodeDef TL_NODES[] = {
    {"TLVendorName", T_STRING, F_RO, VIS_BEGINNER, 1, "Vendor of the transport layer"},
    {"TLModelName", T_STRING, F_RO, VIS_BEGINNER, 1, "Model of the transport layer"},
    {"TLType", T_STRING, F_RO, VIS_BEGINNER, 1, "Transport layer type"},
};
static const NodeDef IF_NODES[] = {
    {"InterfaceID", T_STRING, F_RO, VIS_BEGINNER, 1, "Interface the camera is on"},
    {"InterfaceType", T_STRING, F_RO, VIS_BEGINNER, 1, "Transport of the interface"},
};
static const NodeDef DS_NODES[] = {
    {"StreamID", T_STRING, F_RO, VIS_BEGINNER, 1, "Data stream of the camera"},
    {"StreamType", T_STRING, F_RO, VIS_BEGINNER, 1, "Transport of the data stream"},
};
static const struct { const NodeDef *defs; int count; } MAPS[XML_COUNT] = {
    {CAMERA_NODES, N_CAMERA_COUNT}, {CARD_NODES, 2}, {TL_NODES, 3}, {IF_NODES, 2}, {DS_NODES, 2}};

typedef struct { int64_t i; double f; char s[64]; } Value;

/* ---- simulated cameras ---- */
struct Dev;
typedef struct Cam {
    int tl, devType, clPort, hasCamera;
    const char *model, *serial, *version;
    uint32_t ip, mask, gateway;
    Value values[XML_COUNT][N_CAMERA_COUNT];
    struct Dev *owner; /* the handle that has it open */
    int lp3dMode;
} Cam;

typedef struct Payload {
    struct Payload *next;
    uint64_t frameID, timeStamp;
    uint32_t counter;
    int mode, pixelType, hasChunk, devType;
    uint32_t width, height; /* of the image; for contours, points and profiles */
    double exposure, gain;
    uint8_t *data; /* raw image, LP3D heights (uint16) or SL3D range (float) */
    size_t size;
    uint8_t *gray, *left, *right; /* LP3D intensity, SL3D 2D images */
    uint8_t *valid;               /* LP3D: 1 where the laser returned */
    double chunkExposure, chunkGain;
    uint64_t chunkTimeStamp;
} Payload;

typedef struct Dev {
    struct Dev *next;
    Cam *cam;
    int open, clCamOpen, grabbing, stop;
    pthread_t producer;
    pthread_cond_t cond;
    Payload *queue[64];
    int queued;
    uint64_t made, takenUpTo;
    int triggers;
    int strategy;
    uint32_t timeout, bufferCount;
    EventCallback eventFn;
    void *eventTag;
    PayloadCallback payloadFn;
    void *payloadTag;
    int autoFree;
    uint64_t startNs;
    /* recording */
    FILE *record;
    RECORD_INFO recordInfo;
    long moviPos;
    uint32_t recordFrames, recordCap;
    uint32_t *recordIndex; /* offset, size pairs */
} Dev;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Cam g_cams[7];
static int g_ready;
static Dev *g_devs;
static Payload *g_payloads;
static char g_logPath[4096];

static uint64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000000000ull + (uint64_t)ts.tv_nsec;
}

static uint32_t ip4(int a, int b, int c, int d) /* stored in memory as a.b.c.d */
{
    uint8_t bytes[4] = {(uint8_t)a, (uint8_t)b, (uint8_t)c, (uint8_t)d};
    uint32_t v;
    memcpy(&v, bytes, 4);
    return v;
}

static void copy_str(char *dst, size_t size, const char *src)
{
    snprintf(dst, size, "%s", src);
}

static const char *tl_name(int tl)
{
    return tl == TL_GIGE ? "GEV" : tl == TL_USB3 ? "U3V" : tl == TL_CL ? "CL" : "CXP";
}

static void init_cams(void)
{
    static const struct { int tl, devType, clPort, hasCamera; const char *model, *serial; } defs[7] = {
        {TL_GIGE, DEV_2D, 0, 1, "SIM-GE-2D (simulated)", "SIMGE2D001"},
        {TL_CXP, DEV_2D, 0, 1, "SIM-CXP-2D (simulated)", "SIMCXP0001"},
        {TL_USB3, DEV_2D, 0, 1, "SIM-U3-2D (simulated)", "SIMU32D001"},
        {TL_GIGE, DEV_3DLP, 0, 1, "SIM-GE-LP3D (simulated)", "SIMGELP001"},
        {TL_GIGE, DEV_3DSL, 0, 1, "SIM-GE-SL3D (simulated)", "SIMGESL001"},
        {TL_CL, DEV_2D, 0, 1, "SIM-CL-2D (simulated)", "SIMCL00100"},
        {TL_CL, DEV_UNKNOWN, 1, 0, "SIM-CL-GRABBER (simulated)", "SIMCL00101"},
    };
    for (int i = 0; i < 7; i++) {
        Cam *c = &g_cams[i];
        memset(c, 0, sizeof(*c));
        c->tl = defs[i].tl;
        c->devType = defs[i].devType;
        c->clPort = defs[i].clPort;
        c->hasCamera = defs[i].hasCamera;
        c->model = defs[i].model;
        c->serial = defs[i].serial;
        c->version = "1.0.0 (simulated)";
        c->ip = ip4(127, 0, 0, 1 + i);
        c->mask = ip4(255, 0, 0, 0);
        c->gateway = ip4(127, 0, 0, 254);
        Value *v = c->values[XML_CAMERA];
        v[N_WIDTH].i = c->devType == DEV_3DLP ? 512 : 640;
        v[N_HEIGHT].i = c->devType == DEV_3DLP ? 200 : 480;
        v[N_PIXEL_FORMAT].i = PIX_MONO8;
        v[N_EXPOSURE].f = 10000;
        v[N_FR].f = 30;
        copy_str(v[N_VENDOR].s, 64, "SciCamSDK stand-in");
        copy_str(v[N_MODEL].s, 64, c->model);
        copy_str(v[N_SERIAL].s, 64, c->serial);
        snprintf(c->values[XML_CARD][0].s, 64, "SIMCL001 port %d", c->clPort);
        copy_str(c->values[XML_CARD][1].s, 64, "CL");
        copy_str(c->values[XML_TL][0].s, 64, "SciCamSDK stand-in");
        snprintf(c->values[XML_TL][1].s, 64, "Simulated %s transport layer", tl_name(c->tl));
        copy_str(c->values[XML_TL][2].s, 64, tl_name(c->tl));
        snprintf(c->values[XML_IF][0].s, 64, "%s-IF-%d", tl_name(c->tl), c->tl == TL_CL ? c->clPort : 0);
        copy_str(c->values[XML_IF][1].s, 64, tl_name(c->tl));
        snprintf(c->values[XML_DS][0].s, 64, "%s-Stream0", c->serial);
        copy_str(c->values[XML_DS][1].s, 64, tl_name(c->tl));
    }
}

/* Takes the global lock; the cameras are made on first use. */
static void lock(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_ready) {
        FreeImage_Initialise(FALSE);
        init_cams();
        g_ready = 1;
    }
}

static void unlock(void)
{
    pthread_mutex_unlock(&g_lock);
}

static void log_line(const char *fmt, ...)
{
    if (!g_logPath[0]) {
        return;
    }
    FILE *f = fopen(g_logPath, "a");
    if (!f) {
        return;
    }
    time_t t = time(NULL);
    char stamp[32];
    strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", localtime(&t));
    fprintf(f, "%s ", stamp);
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

static Dev *find_dev(void *h)
{
    for (Dev *d = g_devs; d; d = d->next) {
        if (d == h) {
            return d;
        }
    }
    return NULL;
}

static Payload *find_payload(void *p)
{
    for (Payload *q = g_payloads; q; q = q->next) {
        if (q == p) {
            return q;
        }
    }
    return NULL;
}

static void free_payload(Payload *p) /* with the lock held */
{
    for (Payload **pp = &g_payloads; *pp; pp = &(*pp)->next) {
        if (*pp == p) {
            *pp = p->next;
            break;
        }
    }
    free(p->data);
    free(p->gray);
    free(p->left);
    free(p->right);
    free(p->valid);
    free(p);
}

static void drop_queue(Dev *d)
{
    for (int i = 0; i < d->queued; i++) {
        free_payload(d->queue[i]);
    }
    d->queued = 0;
}

/* Looks up an open handle: null or unknown -> INCORRECT_INIT_OBJECT, closed -> NOT_OPEN. */
static uint32_t open_dev(void *h, Dev **out)
{
    Dev *d = h ? find_dev(h) : NULL;
    if (!d) {
        return E_INCORRECT_INIT_OBJECT;
    }
    if (!d->open) {
        return E_NOT_OPEN;
    }
    *out = d;
    return OK;
}

/* ---- SDK, discovery and handles ---- */
API uint32_t SciCam_GetSDKVersion(void)
{
    return SDK_VERSION;
}

API uint32_t SciCam_SetSDKLogPath(const char *logPath)
{
    if (!logPath || !logPath[0]) {
        return E_PARAM_INVALID;
    }
    char path[4096];
    snprintf(path, sizeof(path), "%s/SciCamSDK.log", logPath);
    FILE *f = fopen(path, "a");
    if (!f) {
        return E_FILE_OPEN_FAILED;
    }
    fclose(f);
    lock();
    copy_str(g_logPath, sizeof(g_logPath), path);
    unlock();
    return OK;
}

static void fill_info(const Cam *c, DEVICE_INFO *out)
{
    memset(out, 0, sizeof(*out));
    out->tlType = c->tl;
    out->devType = c->devType;
    const char *user = c->values[XML_CAMERA][N_USER_ID].s;
    char status = c->owner ? 2 : 1;
    if (c->tl == TL_GIGE) {
        GIGE_INFO *g = (GIGE_INFO *)out->info;
        g->status = status;
        copy_str(g->name, 64, c->model);
        copy_str(g->manufactureName, 32, c->values[XML_CAMERA][N_VENDOR].s);
        copy_str(g->modelName, 32, c->model);
        copy_str(g->version, 32, c->version);
        copy_str(g->userDefineName, 16, user);
        copy_str(g->serialNumber, 16, c->serial);
        uint8_t mac[6] = {0x02, 0x53, 0x43, 0x49, 0x00, (uint8_t)(c - g_cams)};
        memcpy(g->mac, mac, 6);
        g->ip = c->ip;
        g->mask = c->mask;
        g->gateway = c->gateway;
        g->adapterIp = ip4(127, 0, 0, 1);
        g->adapterMask = ip4(255, 0, 0, 0);
        copy_str(g->adapterName, 260, "lo");
    } else if (c->tl == TL_USB3) {
        USB3_INFO *u = (USB3_INFO *)out->info;
        u->status = status;
        copy_str(u->name, 64, c->model);
        copy_str(u->manufactureName, 64, c->values[XML_CAMERA][N_VENDOR].s);
        copy_str(u->modelName, 64, c->model);
        copy_str(u->version, 64, c->version);
        copy_str(u->userDefineName, 64, user);
        copy_str(u->serialNumber, 64, c->serial);
        snprintf(u->guid, 64, "SIM-U3V-GUID-%s", c->serial);
        copy_str(u->U3VVersion, 64, "1.0");
        copy_str(u->GenCPVersion, 64, "1.0");
    } else if (c->tl == TL_CL) {
        CL_INFO *l = (CL_INFO *)out->info;
        l->cardStatus = 2;
        snprintf(l->cardName, 64, "SIM-CL-GRABBER port %d", c->clPort);
        copy_str(l->cardManufacture, 64, "SciCamSDK stand-in");
        copy_str(l->cardModel, 64, "SIM-CL-GRABBER (simulated)");
        copy_str(l->cardVersion, 64, c->version);
        copy_str(l->cardUserDefineName, 64, user);
        copy_str(l->cardSerialNumber, 64, c->serial);
        l->cameraStatus = c->hasCamera ? 2 : 0;
        if (c->hasCamera) {
            l->cameraType = 1;
            l->cameraBaud = 9600;
            copy_str(l->cameraManufacture, 64, "SciCamSDK stand-in");
            copy_str(l->cameraFamily, 64, "SIM-CL");
            copy_str(l->cameraModel, 64, c->model);
            copy_str(l->cameraVersion, 64, c->version);
            copy_str(l->cameraSerialNumber, 64, c->serial);
            copy_str(l->cameraProtocol, 256, "Base;Medium;Full");
        }
        snprintf(l->cameraSerialPort, 64, "SIMCOM%d", c->clPort);
    } else {
        snprintf((char *)out->info, 2048, "%s %s, vendor %s, version %s, user name %s", c->serial, c->model,
                 c->values[XML_CAMERA][N_VENDOR].s, c->version, user);
    }
}

API uint32_t SciCam_DiscoveryDevices(DEVICE_INFO_LIST *list, uint32_t tlType)
{
    if (!list) {
        return E_PARAM_INVALID;
    }
    lock();
    list->count = 0;
    for (int i = 0; i < 7; i++) {
        const Cam *c = &g_cams[i];
        if (!(tlType & (uint32_t)c->tl) || (c->tl == TL_CL && (tlType & TL_CL_CAM_ONLY) && !c->hasCamera)) {
            continue;
        }
        fill_info(c, &list->dev[list->count++]);
    }
    unlock();
    return OK;
}

static const char *info_serial(const DEVICE_INFO *info)
{
    switch (info->tlType) {
    case TL_GIGE: return ((const GIGE_INFO *)info->info)->serialNumber;
    case TL_USB3: return ((const USB3_INFO *)info->info)->serialNumber;
    case TL_CL: return ((const CL_INFO *)info->info)->cardSerialNumber;
    default: return (const char *)info->info; /* CXP: the identity string starts with the serial */
    }
}

API uint32_t SciCam_CreateDevice(void **phDev, const DEVICE_INFO *info)
{
    if (!phDev || !info) {
        return E_PARAM_INVALID;
    }
    lock();
    const char *serial = info_serial(info);
    Cam *cam = NULL;
    for (int i = 0; i < 7 && !cam; i++) {
        size_t n = strlen(g_cams[i].serial);
        if (g_cams[i].tl == info->tlType && strncmp(serial, g_cams[i].serial, n) == 0 &&
            (serial[n] == 0 || serial[n] == ' ')) {
            cam = &g_cams[i];
        }
    }
    if (!cam) {
        unlock();
        return E_NOT_FOUND;
    }
    Dev *d = calloc(1, sizeof(Dev));
    if (!d) {
        unlock();
        return E_MEMORY_ALLOCATION;
    }
    d->cam = cam;
    d->timeout = 1000;
    d->bufferCount = 8;
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&d->cond, &attr);
    pthread_condattr_destroy(&attr);
    d->next = g_devs;
    g_devs = d;
    *phDev = d;
    unlock();
    return OK;
}

API uint32_t SciCam_OpenDevice(void *h)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    uint32_t ret = !d ? E_INCORRECT_INIT_OBJECT : d->open ? E_ALLREADY_OPEN : d->cam->owner ? E_OCCUPANCY : OK;
    if (ret == OK) {
        d->open = 1;
        d->cam->owner = d;
        log_line("open %s", d->cam->serial);
    }
    unlock();
    return ret;
}

API uint32_t SciCam_StopGrabbing(void *h);
static void stop_recording(Dev *d);

API uint32_t SciCam_CloseDevice(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    int grabbing = ret == OK && d->grabbing;
    unlock();
    if (ret != OK) {
        return ret;
    }
    if (grabbing) {
        SciCam_StopGrabbing(h);
    }
    lock();
    d->open = 0;
    d->clCamOpen = 0;
    d->cam->owner = NULL;
    log_line("close %s", d->cam->serial);
    unlock();
    return OK;
}

API uint32_t SciCam_DeleteDevice(void *h)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    int isOpen = d && d->open;
    unlock();
    if (!d) {
        return E_INCORRECT_INIT_OBJECT;
    }
    if (isOpen) {
        SciCam_CloseDevice(h);
    }
    lock();
    stop_recording(d);
    for (Dev **pp = &g_devs; *pp; pp = &(*pp)->next) {
        if (*pp == d) {
            *pp = d->next;
            break;
        }
    }
    unlock();
    pthread_cond_destroy(&d->cond);
    free(d);
    return OK;
}

API uint8_t SciCam_IsDeviceOpen(void *h)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    uint8_t open = d && d->open;
    unlock();
    return open;
}

API uint32_t SciCam_Gige_ModifyCamIp(const char *sn, uint32_t ip, uint32_t mask, uint32_t gateway)
{
    if (!sn) {
        return E_PARAM_INVALID;
    }
    lock();
    uint32_t ret = E_NOT_FOUND;
    for (int i = 0; i < 7; i++) {
        Cam *c = &g_cams[i];
        if (c->tl == TL_GIGE && strcmp(c->serial, sn) == 0) {
            ret = (ip == 0 || c->owner) ? E_MODIFY_IP_FAILED : OK;
            if (ret == OK) {
                c->ip = ip;
                c->mask = mask;
                c->gateway = gateway;
            }
        }
    }
    unlock();
    return ret;
}

static uint32_t cl_dev(void *h, Dev **out)
{
    uint32_t ret = open_dev(h, out);
    if (ret == OK && (*out)->cam->tl != TL_CL) {
        ret = E_NOT_SUPPORT;
    }
    return ret;
}

API uint32_t SciCam_CL_OpenCam(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = cl_dev(h, &d);
    if (ret == OK) {
        if (!d->cam->hasCamera) {
            ret = E_NOT_FOUND;
        } else if (d->clCamOpen) {
            ret = E_ALLREADY_OPEN;
        } else {
            d->clCamOpen = 1;
        }
    }
    unlock();
    return ret;
}

API uint32_t SciCam_CL_CloseCam(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = cl_dev(h, &d);
    if (ret == OK) {
        ret = d->clCamOpen ? OK : E_NOT_OPEN;
        d->clCamOpen = 0;
    }
    unlock();
    return ret;
}

API uint8_t SciCam_CL_IsCamOpen(void *h)
{
    lock();
    Dev *d = NULL;
    uint8_t open = cl_dev(h, &d) == OK && d->clCamOpen;
    unlock();
    return open;
}

/* ---- nodes ---- */
static int has_map(const Cam *c, int xml)
{
    return xml == XML_CAMERA ? c->hasCamera : xml == XML_CARD ? c->tl == TL_CL : 1;
}

static double resulting_frame_rate(const Cam *c)
{
    const Value *v = c->values[XML_CAMERA];
    double rate = 30;
    if (1e6 / v[N_EXPOSURE].f < rate) {
        rate = 1e6 / v[N_EXPOSURE].f;
    }
    if (v[N_FR_ENABLE].i && v[N_FR].f < rate) {
        rate = v[N_FR].f;
    }
    return rate;
}

static int access_mode(const Dev *d, const NodeDef *n)
{
    if (n->type == T_CMD) {
        return ACC_WO;
    }
    return (n->flags & F_RO) || ((n->flags & F_LOCK) && d->grabbing) ? ACC_RO : ACC_RW;
}

/* Looks up an open device whose camera has the XML map xml, with the global lock held. */
static uint32_t open_map(void *h, int xml, Dev **pd)
{
    uint32_t ret = open_dev(h, pd);
    if (ret == OK && (xml < 0 || xml >= XML_COUNT)) {
        ret = E_NODE_XML_TYPE;
    } else if (ret == OK && !has_map((*pd)->cam, xml)) {
        ret = E_NOT_SUPPORT;
    }
    return ret;
}

/*
 * Finds a node of an open device with the global lock held. type < 0 takes any type; a write
 * also checks the access mode.
 */
static uint32_t find_node(void *h, int xml, const char *key, int type, int write, Dev **pd, const NodeDef **pn, Value **pv)
{
    uint32_t ret = open_map(h, xml, pd);
    if (ret != OK) {
        return ret;
    }
    if (!key) {
        return E_PARAM_INVALID;
    }
    for (int i = 0; i < MAPS[xml].count; i++) {
        const NodeDef *n = &MAPS[xml].defs[i];
        if (strcmp(n->name, key) == 0) {
            if (type >= 0 && n->type != type) {
                return E_NODE_TYPE_UNMATCH;
            }
            if (write && access_mode(*pd, n) == ACC_RO) {
                return E_NODE_WRITE_FORBIDDEN;
            }
            *pn = n;
            *pv = &(*pd)->cam->values[xml][i];
            return OK;
        }
    }
    return E_NODE_NAME_INVALID;
}

#define NODE_CALL(xml, key, type, write, ...)                        \
    do {                                                              \
        Dev *d;                                                       \
        const NodeDef *n;                                             \
        Value *v;                                                     \
        lock();                                                       \
        uint32_t ret = find_node(h, xml, key, type, write, &d, &n, &v); \
        if (ret == OK) {                                              \
            __VA_ARGS__;                                              \
        }                                                             \
        unlock();                                                     \
        return ret;                                                   \
    } while (0)

static uint32_t set_int(const NodeDef *n, Value *v, int64_t val)
{
    if (val < n->imin || val > n->imax || (val - n->imin) % n->iinc != 0) {
        return E_NODE_VALUE;
    }
    v->i = val;
    return OK;
}

static uint32_t set_float(const NodeDef *n, Value *v, double val)
{
    if (!(val >= n->fmin && val <= n->fmax)) {
        return E_NODE_VALUE;
    }
    v->f = val;
    return OK;
}

static uint32_t set_enum(const NodeDef *n, Value *v, int64_t val, const char *desc)
{
    for (int i = 0; i < n->nitems; i++) {
        if (desc ? strcmp(n->items[i].desc, desc) == 0 : n->items[i].val == val) {
            v->i = n->items[i].val;
            return OK;
        }
    }
    return E_NODE_VALUE;
}

static uint32_t set_string(const NodeDef *n, Value *v, const char *val)
{
    if (!val) {
        return E_PARAM_INVALID;
    }
    if ((int64_t)strlen(val) > n->imax) {
        return E_NODE_VALUE;
    }
    copy_str(v->s, sizeof(v->s), val);
    return OK;
}

static uint32_t run_command(Dev *d, const NodeDef *n)
{
    if (n != &CAMERA_NODES[N_TRIGGER_SOFTWARE]) {
        return OK;
    }
    const Value *v = d->cam->values[XML_CAMERA];
    if (v[N_TRIGGER_MODE].i != 1 || v[N_TRIGGER_SOURCE].i != 0) {
        return E_SOFTWARE_TRIGGER;
    }
    if (d->grabbing) {
        d->triggers++;
        pthread_cond_broadcast(&d->cond);
    }
    return OK;
}

API uint32_t SciCam_GetIntValueEx(void *h, int xml, const char *key, NODE_VAL_INT *p)
{
    NODE_CALL(xml, key, T_INT, 0, {
        p->nVal = v->i;
        p->nMax = n->imax;
        p->nMin = n->imin;
        p->nInc = n->iinc;
    });
}

API uint32_t SciCam_SetIntValueEx(void *h, int xml, const char *key, int64_t val)
{
    NODE_CALL(xml, key, T_INT, 1, ret = set_int(n, v, val));
}

API uint32_t SciCam_GetFloatValueEx(void *h, int xml, const char *key, NODE_VAL_FLOAT *p)
{
    NODE_CALL(xml, key, T_FLOAT, 0, {
        p->dVal = n == &CAMERA_NODES[N_RESULTING_FR] ? resulting_frame_rate(d->cam) : v->f;
        p->dMax = n->fmax;
        p->dMin = n->fmin;
        p->dInc = 0;
    });
}

API uint32_t SciCam_SetFloatValueEx(void *h, int xml, const char *key, double val)
{
    NODE_CALL(xml, key, T_FLOAT, 1, ret = set_float(n, v, val));
}

API uint32_t SciCam_GetBoolValueEx(void *h, int xml, const char *key, int32_t *p)
{
    NODE_CALL(xml, key, T_BOOL, 0, *p = v->i != 0);
}

API uint32_t SciCam_SetBoolValueEx(void *h, int xml, const char *key, int32_t val)
{
    NODE_CALL(xml, key, T_BOOL, 1, v->i = val != 0);
}

API uint32_t SciCam_GetStringValueEx(void *h, int xml, const char *key, NODE_VAL_STRING *p)
{
    NODE_CALL(xml, key, T_STRING, 0, copy_str(p->val, sizeof(p->val), v->s));
}

API uint32_t SciCam_SetStringValueEx(void *h, int xml, const char *key, const char *val)
{
    NODE_CALL(xml, key, T_STRING, 1, ret = set_string(n, v, val));
}

API uint32_t SciCam_GetEnumValueEx(void *h, int xml, const char *key, NODE_VAL_ENUM *p)
{
    NODE_CALL(xml, key, T_ENUM, 0, {
        p->nVal = v->i;
        p->itemCount = (uint32_t)n->nitems;
        for (int i = 0; i < n->nitems; i++) {
            p->items[i].val = n->items[i].val;
            copy_str(p->items[i].desc, sizeof(p->items[i].desc), n->items[i].desc);
        }
    });
}

API uint32_t SciCam_SetEnumValueEx(void *h, int xml, const char *key, int64_t val)
{
    NODE_CALL(xml, key, T_ENUM, 1, ret = set_enum(n, v, val, NULL));
}

API uint32_t SciCam_SetEnumValueByStringEx(void *h, int xml, const char *key, const char *val)
{
    NODE_CALL(xml, key, T_ENUM, 1, ret = val ? set_enum(n, v, 0, val) : E_PARAM_INVALID);
}

API uint32_t SciCam_SetCommandValueEx(void *h, int xml, const char *key)
{
    NODE_CALL(xml, key, T_CMD, 0, ret = run_command(d, n));
}

API uint32_t SciCam_GetNodeTypeEx(void *h, int xml, const char *key, int32_t *p)
{
    NODE_CALL(xml, key, -1, 0, *p = n->type);
}

API uint32_t SciCam_GetNodeNameSpaceEx(void *h, int xml, const char *key, int32_t *p)
{
    NODE_CALL(xml, key, -1, 0, *p = NS_STANDARD);
}

API uint32_t SciCam_GetNodeVisibilityEx(void *h, int xml, const char *key, int32_t *p)
{
    NODE_CALL(xml, key, -1, 0, *p = n->vis);
}

API uint32_t SciCam_GetNodeAccessModeEx(void *h, int xml, const char *key, int32_t *p)
{
    NODE_CALL(xml, key, -1, 0, *p = access_mode(d, n));
}

API uint32_t SciCam_GetNodesEx(void *h, int xml, CAM_NODE *nodes, uint32_t *count)
{
    if (!count) {
        return E_PARAM_INVALID;
    }
    lock();
    Dev *d = NULL;
    uint32_t ret = open_map(h, xml, &d);
    if (ret == OK) {
        uint32_t needed = (uint32_t)MAPS[xml].count;
        if (nodes && *count < needed) {
            ret = E_INSUFFICIENT_MEMORY;
        } else if (nodes) {
            for (uint32_t i = 0; i < needed; i++) {
                const NodeDef *n = &MAPS[xml].defs[i];
                memset(&nodes[i], 0, sizeof(CAM_NODE));
                nodes[i].type = n->type;
                nodes[i].nameSpace = NS_STANDARD;
                nodes[i].visibility = n->vis;
                nodes[i].accessMode = access_mode(d, n);
                nodes[i].level = n->level;
                copy_str(nodes[i].name, 256, n->name);
                copy_str(nodes[i].desc, 256, n->desc);
            }
        }
        *count = needed;
    }
    unlock();
    return ret;
}

API uint32_t SciCam_FeatureSaveEx(void *h, int xml, const char *file)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_map(h, xml, &d);
    FILE *f = ret == OK && file ? fopen(file, "w") : NULL;
    if (ret == OK && !f) {
        ret = E_FILE_OPEN_FAILED;
    }
    for (int i = 0; ret == OK && i < MAPS[xml].count; i++) {
        const NodeDef *n = &MAPS[xml].defs[i];
        const Value *v = &d->cam->values[xml][i];
        if (n->type == T_CMD || (n->flags & F_RO)) {
            continue;
        }
        if (n->type == T_FLOAT) {
            fprintf(f, "%s=%.17g\n", n->name, v->f);
        } else if (n->type == T_STRING) {
            fprintf(f, "%s=%s\n", n->name, v->s);
        } else if (n->type == T_ENUM) {
            for (int k = 0; k < n->nitems; k++) {
                if (n->items[k].val == v->i) {
                    fprintf(f, "%s=%s\n", n->name, n->items[k].desc);
                }
            }
        } else {
            fprintf(f, "%s=%lld\n", n->name, (long long)v->i);
        }
    }
    if (f) {
        fclose(f);
    }
    unlock();
    return ret;
}

API uint32_t SciCam_SetIntValue(void *h, const char *key, int64_t val);

/* Sets each Name=Value line back; the first failure is returned after the rest are tried. */
API uint32_t SciCam_FeatureLoadEx(void *h, int xml, const char *file)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_map(h, xml, &d);
    unlock();
    if (ret != OK) {
        return ret;
    }
    FILE *f = file ? fopen(file, "r") : NULL;
    if (!f) {
        return E_FILE_OPEN_FAILED;
    }
    char line[1200];
    while (fgets(line, sizeof(line), f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (!eq) {
            continue;
        }
        *eq = 0;
        const char *val = eq + 1;
        int32_t type = T_UNKNOWN;
        uint32_t r = SciCam_GetNodeTypeEx(h, xml, line, &type);
        if (r == OK) {
            switch (type) {
            case T_INT: r = SciCam_SetIntValueEx(h, xml, line, strtoll(val, NULL, 10)); break;
            case T_FLOAT: r = SciCam_SetFloatValueEx(h, xml, line, strtod(val, NULL)); break;
            case T_BOOL: r = SciCam_SetBoolValueEx(h, xml, line, atoi(val)); break;
            case T_ENUM: r = SciCam_SetEnumValueByStringEx(h, xml, line, val); break;
            case T_STRING: r = SciCam_SetStringValueEx(h, xml, line, val); break;
            default: r = E_NODE_WRITE_FORBIDDEN; break;
            }
        }
        if (ret == OK) {
            ret = r;
        }
    }
    fclose(f);
    return ret;
}

/* the Camera map's calls */
API uint32_t SciCam_GetIntValue(void *h, const char *key, NODE_VAL_INT *p) { return SciCam_GetIntValueEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_SetIntValue(void *h, const char *key, int64_t val) { return SciCam_SetIntValueEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_GetFloatValue(void *h, const char *key, NODE_VAL_FLOAT *p) { return SciCam_GetFloatValueEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_SetFloatValue(void *h, const char *key, double val) { return SciCam_SetFloatValueEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_GetBoolValue(void *h, const char *key, int32_t *p) { return SciCam_GetBoolValueEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_SetBoolValue(void *h, const char *key, int32_t val) { return SciCam_SetBoolValueEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_GetStringValue(void *h, const char *key, NODE_VAL_STRING *p) { return SciCam_GetStringValueEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_SetStringValue(void *h, const char *key, const char *val) { return SciCam_SetStringValueEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_GetEnumValue(void *h, const char *key, NODE_VAL_ENUM *p) { return SciCam_GetEnumValueEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_SetEnumValue(void *h, const char *key, int64_t val) { return SciCam_SetEnumValueEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_SetEnumValueByString(void *h, const char *key, const char *val) { return SciCam_SetEnumValueByStringEx(h, XML_CAMERA, key, val); }
API uint32_t SciCam_SetCommandValue(void *h, const char *key) { return SciCam_SetCommandValueEx(h, XML_CAMERA, key); }
API uint32_t SciCam_GetNodes(void *h, CAM_NODE *nodes, uint32_t *count) { return SciCam_GetNodesEx(h, XML_CAMERA, nodes, count); }
API uint32_t SciCam_GetNodeType(void *h, const char *key, int32_t *p) { return SciCam_GetNodeTypeEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_GetNodeNameSpace(void *h, const char *key, int32_t *p) { return SciCam_GetNodeNameSpaceEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_GetNodeVisibility(void *h, const char *key, int32_t *p) { return SciCam_GetNodeVisibilityEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_GetNodeAccessMode(void *h, const char *key, int32_t *p) { return SciCam_GetNodeAccessModeEx(h, XML_CAMERA, key, p); }
API uint32_t SciCam_FeatureSave(void *h, const char *file) { return SciCam_FeatureSaveEx(h, XML_CAMERA, file); }
API uint32_t SciCam_FeatureLoad(void *h, const char *file) { return SciCam_FeatureLoadEx(h, XML_CAMERA, file); }

/* ---- frames ---- */
static int bytes_per_pixel(int pixelType)
{
    switch (pixelType) {
    case PIX_MONO8: case PIX_BAYERRG8: return 1;
    case PIX_MONO12: return 2;
    case PIX_RGB8: return 3;
    default: return 0;
    }
}

/* The test pattern: red rises and blue falls along x, green rises along y; all move with f. */
static void pattern_rgb(uint32_t x, uint32_t y, uint32_t w, uint32_t h, uint64_t f, uint8_t rgb[3])
{
    rgb[0] = (uint8_t)(x * 256 / w + f * 4);
    rgb[1] = (uint8_t)(y * 256 / h + f * 2);
    rgb[2] = (uint8_t)(255 - x * 256 / w + f * 4);
}

static int fill_2d(Payload *p, int pixelType)
{
    uint32_t w = p->width, h = p->height;
    uint64_t f = p->frameID;
    p->size = (size_t)w * h * bytes_per_pixel(pixelType);
    p->data = malloc(p->size);
    if (!p->data) {
        return 0;
    }
    for (uint32_t y = 0; y < h; y++) {
        for (uint32_t x = 0; x < w; x++) {
            size_t i = (size_t)y * w + x;
            uint8_t rgb[3];
            pattern_rgb(x, y, w, h, f, rgb);
            switch (pixelType) {
            case PIX_MONO8: p->data[i] = (uint8_t)(x + y + f * 4); break;
            case PIX_MONO12: {
                uint16_t v = (uint16_t)(((x + y) * 4 + f * 16) & 0xFFF);
                p->data[2 * i] = (uint8_t)(v & 0xFF);
                p->data[2 * i + 1] = (uint8_t)(v >> 8);
                break;
            }
            case PIX_BAYERRG8: p->data[i] = rgb[(y & 1) + (x & 1)]; break; /* RGGB */
            default: memcpy(&p->data[3 * i], rgb, 3); break;
            }
        }
    }
    return 1;
}

/* A laser profile: a moving wave with some points that gave no return. */
static int fill_lp3d(Payload *p, int mode)
{
    uint32_t w = p->width, profiles = mode == MODE_LP3D_CONTOUR ? 1 : p->height;
    size_t n = (size_t)w * profiles;
    uint64_t f = p->frameID;
    p->height = profiles;
    p->size = n * 2;
    p->data = malloc(p->size);
    p->gray = malloc(n);
    p->valid = malloc(n);
    if (!p->data || !p->gray || !p->valid) {
        return 0;
    }
    uint16_t *heights = (uint16_t *)p->data;
    for (uint32_t k = 0; k < profiles; k++) {
        for (uint32_t x = 0; x < w; x++) {
            size_t i = (size_t)k * w + x;
            double z = 20000 + 8000 * sin(2 * M_PI * (double)(x + 4 * f) / w) + 20.0 * k;
            p->valid[i] = (x * 7 + k * 3 + f * 5) % 37 != 0;
            heights[i] = p->valid[i] ? (uint16_t)z : 0;
            p->gray[i] = p->valid[i] ? (uint8_t)(40 + (x + k + f) % 200) : 0;
        }
    }
    return 1;
}

/* A striped structured-light frame: a range image in mm and the two camera views. */
static int fill_sl3d(Payload *p)
{
    uint32_t w = p->width, h = p->height;
    size_t n = (size_t)w * h;
    uint64_t f = p->frameID;
    p->size = n * sizeof(float);
    p->data = malloc(p->size);
    p->left = malloc(n);
    p->right = malloc(n);
    if (!p->data || !p->left || !p->right) {
        return 0;
    }
    float *range = (float *)p->data;
    for (uint32_t y = 0; y < h; y++) {
        for (uint32_t x = 0; x < w; x++) {
            size_t i = (size_t)y * w + x;
            range[i] = (float)(100 + 20 * sin((x + 2.0 * f) / 20) * cos(y / 25.0));
            p->left[i] = (uint8_t)(128 + 100 * sin(2 * M_PI * x / 32 + f / 2.0));
            p->right[i] = (uint8_t)(128 + 100 * sin(2 * M_PI * (x + range[i] / 10) / 32 + f / 2.0));
        }
    }
    return 1;
}

/* Makes the next frame from the camera's nodes; called with the lock held, which is let go while the pixels are made. */
static Payload *make_frame(Dev *d)
{
    Cam *c = d->cam;
    const Value *v = c->values[XML_CAMERA];
    Payload *p = calloc(1, sizeof(Payload));
    if (!p) {
        return NULL;
    }
    p->frameID = ++d->made;
    p->counter = (uint32_t)d->made;
    p->timeStamp = now_ns() - d->startNs;
    p->width = (uint32_t)v[N_WIDTH].i;
    p->height = (uint32_t)v[N_HEIGHT].i;
    p->exposure = v[N_EXPOSURE].f;
    p->gain = v[N_GAIN].f;
    p->hasChunk = v[N_CHUNK_MODE].i != 0;
    p->chunkExposure = p->exposure;
    p->chunkGain = p->gain;
    p->chunkTimeStamp = p->timeStamp;
    p->devType = c->devType;
    int ok;
    if (c->devType == DEV_3DLP) {
        static const int MODES[4] = {MODE_LP3D_IMAGE, MODE_LP3D_IMAGE, MODE_LP3D_CONTOUR, MODE_LP3D_BATCH};
        p->mode = MODES[c->lp3dMode];
        p->pixelType = PIX_COORD3D_C16;
    } else if (c->devType == DEV_3DSL) {
        p->mode = MODE_UNKNOWN;
        p->pixelType = PIX_COORD3D_C32F;
    } else {
        p->mode = MODE_2D;
        p->pixelType = (int)v[N_PIXEL_FORMAT].i;
    }
    /* A frame slower to make than the frame period must not keep Grab and StopGrabbing waiting. */
    unlock();
    ok = c->devType == DEV_3DLP ? fill_lp3d(p, p->mode) : c->devType == DEV_3DSL ? fill_sl3d(p) : fill_2d(p, p->pixelType);
    lock();
    p->next = g_payloads;
    g_payloads = p;
    if (!ok) {
        free_payload(p);
        return NULL;
    }
    return p;
}

/* Hands a made frame to the payload callback or the queue; called and returns with the lock held. */
static void deliver(Dev *d, Payload *p)
{
    if (d->payloadFn) {
        PayloadCallback fn = d->payloadFn;
        void *tag = d->payloadTag;
        int autoFree = d->autoFree;
        unlock();
        fn(p, tag);
        lock();
        if (autoFree && find_payload(p)) {
            free_payload(p);
        }
        return;
    }
    uint64_t dropped = 0;
    if (d->queued >= (int)d->bufferCount) {
        dropped = d->queue[0]->frameID;
        free_payload(d->queue[0]);
        memmove(d->queue, d->queue + 1, sizeof(Payload *) * (size_t)(--d->queued));
    }
    d->queue[d->queued++] = p;
    pthread_cond_broadcast(&d->cond);
    if (dropped && d->eventFn) {
        CAM_EVENT evt = {EVENT_FRAME_SKIP, now_ns(), &dropped, sizeof(dropped)};
        EventCallback fn = d->eventFn;
        void *tag = d->eventTag;
        unlock();
        fn(&evt, tag);
        lock();
    }
}

static void wait_until(Dev *d, uint64_t deadlineNs)
{
    struct timespec ts = {(time_t)(deadlineNs / 1000000000ull), (long)(deadlineNs % 1000000000ull)};
    pthread_cond_timedwait(&d->cond, &g_lock, &ts);
}

static void *producer(void *arg)
{
    Dev *d = arg;
    lock();
    uint64_t due = now_ns();
    while (!d->stop) {
        const Value *v = d->cam->values[XML_CAMERA];
        if (v[N_TRIGGER_MODE].i == 1) {
            if (d->triggers == 0) {
                wait_until(d, now_ns() + 100000000ull);
                continue;
            }
            d->triggers--;
        } else {
            uint64_t now = now_ns();
            if (now < due) {
                wait_until(d, due);
                continue;
            }
            due = (due + 1000000000ull / 2 > now ? due : now) + (uint64_t)(1e9 / resulting_frame_rate(d->cam));
        }
        Payload *p = make_frame(d);
        if (p) {
            deliver(d, p);
        }
    }
    unlock();
    return NULL;
}

API uint32_t SciCam_StartGrabbing(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    if (ret == OK && d->grabbing) {
        ret = E_ALREADY_GRABBING;
    } else if (ret == OK && !d->cam->hasCamera) {
        ret = E_NOT_FOUND;
    }
    if (ret == OK) {
        d->grabbing = 1;
        d->stop = 0;
        d->made = 0;
        d->triggers = 0;
        d->startNs = now_ns();
        if (pthread_create(&d->producer, NULL, producer, d) != 0) {
            d->grabbing = 0;
            ret = E_MEMORY_ALLOCATION;
        } else {
            log_line("start grabbing %s", d->cam->serial);
        }
    }
    unlock();
    return ret;
}

API uint32_t SciCam_StopGrabbing(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    if (ret == OK && (!d->grabbing || d->stop)) {
        ret = E_NOT_GRABBING;
    }
    if (ret != OK) {
        unlock();
        return ret;
    }
    d->stop = 1;
    pthread_cond_broadcast(&d->cond);
    unlock();
    pthread_join(d->producer, NULL);
    lock();
    d->grabbing = 0;
    drop_queue(d);
    pthread_cond_broadcast(&d->cond);
    log_line("stop grabbing %s", d->cam->serial);
    unlock();
    return OK;
}

API uint8_t SciCam_IsGrabbing(void *h)
{
    lock();
    Dev *d = NULL;
    uint8_t grabbing = open_dev(h, &d) == OK && d->grabbing;
    unlock();
    return grabbing;
}

API uint32_t SciCam_Grab(void *h, void **ppayload)
{
    if (!ppayload) {
        return E_PARAM_INVALID;
    }
    *ppayload = NULL;
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    if (ret == OK && !d->grabbing) {
        ret = E_NOT_GRABBING;
    }
    if (ret == OK) {
        if (d->strategy == 2) {
            drop_queue(d);
        }
        uint64_t deadline = now_ns() + (uint64_t)d->timeout * 1000000ull;
        while (d->queued == 0 && d->grabbing && !d->stop && now_ns() < deadline) {
            wait_until(d, deadline);
        }
        if (d->queued == 0) {
            ret = d->grabbing && !d->stop ? E_GRAB_TIMEOUT : E_NOT_GRABBING;
        } else if (d->strategy == 1) {
            *ppayload = d->queue[--d->queued];
            drop_queue(d);
        } else {
            *ppayload = d->queue[0];
            memmove(d->queue, d->queue + 1, sizeof(Payload *) * (size_t)(--d->queued));
        }
    }
    unlock();
    return ret;
}

API uint32_t SciCam_FreePayload(void *h, void *payload)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    Payload *p = payload ? find_payload(payload) : NULL;
    uint32_t ret = !d ? E_INCORRECT_INIT_OBJECT : !p ? E_PARAM_INVALID : OK;
    if (ret == OK) {
        free_payload(p);
    }
    unlock();
    return ret;
}

API uint32_t SciCam_ClearPayloadBuffer(void *h)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    if (ret == OK) {
        drop_queue(d);
    }
    unlock();
    return ret;
}

API uint32_t SciCam_RegisterEventCallback(void *h, EventCallback fn, void *tag)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    if (d) {
        d->eventFn = fn;
        d->eventTag = tag;
    }
    unlock();
    return d ? OK : E_INCORRECT_INIT_OBJECT;
}

API uint32_t SciCam_RegisterPayloadCallBack(void *h, PayloadCallback fn, void *tag, int32_t autoFree)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    if (d) {
        d->payloadFn = fn;
        d->payloadTag = tag;
        d->autoFree = autoFree != 0;
    }
    unlock();
    return d ? OK : E_INCORRECT_INIT_OBJECT;
}

/* Grab settings: get copies the setting out; set checks it, and the buffer count only while idle. */
static uint32_t grab_setting(void *h, int which, uint32_t *get, uint32_t set)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    uint32_t ret = d ? OK : E_INCORRECT_INIT_OBJECT;
    uint32_t *field = !d ? NULL : which == 0 ? (uint32_t *)&d->strategy : which == 1 ? &d->timeout : &d->bufferCount;
    if (ret == OK && get) {
        *get = *field;
    } else if (ret == OK && which == 0 && set > 2) {
        ret = E_PARAM_INVALID;
    } else if (ret == OK && which == 2 && d->grabbing) {
        ret = E_ALREADY_GRABBING;
    } else if (ret == OK && which == 2 && (set == 0 || set > 64)) {
        ret = E_PARAM_INVALID;
    } else if (ret == OK) {
        *field = set;
    }
    unlock();
    return ret;
}

API uint32_t SciCam_GetGrabStrategy(void *h, int32_t *p) { return p ? grab_setting(h, 0, (uint32_t *)p, 0) : E_PARAM_INVALID; }
API uint32_t SciCam_SetGrabStrategy(void *h, int32_t s) { return grab_setting(h, 0, NULL, (uint32_t)s); }
API uint32_t SciCam_GetGrabTimeout(void *h, uint32_t *p) { return p ? grab_setting(h, 1, p, 0) : E_PARAM_INVALID; }
API uint32_t SciCam_SetGrabTimeout(void *h, uint32_t t) { return grab_setting(h, 1, NULL, t); }
API uint32_t SciCam_GetGrabBufferCount(void *h, uint32_t *p) { return p ? grab_setting(h, 2, p, 0) : E_PARAM_INVALID; }
API uint32_t SciCam_SetGrabBufferCount(void *h, uint32_t n) { return grab_setting(h, 2, NULL, n); }

/* ---- reading payloads ---- */
static Payload *payload_of(void *payload)
{
    lock();
    Payload *p = payload ? find_payload(payload) : NULL;
    unlock();
    return p;
}

API uint32_t SciCam_Payload_GetAttribute(void *payload, PAYLOAD_ATTRIBUTE *a)
{
    Payload *p = payload_of(payload);
    if (!p || !a) {
        return E_PARAM_INVALID;
    }
    memset(a, 0, sizeof(*a));
    a->frameID = p->frameID;
    a->isComplete = 1;
    a->hasChunk = (uint8_t)p->hasChunk;
    a->timeStamp = p->timeStamp;
    a->payloadMode = p->mode;
    a->imgAttr.width = p->width;
    a->imgAttr.height = p->height;
    a->imgAttr.pixelType = p->pixelType;
    return OK;
}

API uint32_t SciCam_Payload_GetAttributeEx(void *payload, PAYLOAD_ATTRIBUTE_EX *a)
{
    Payload *p = payload_of(payload);
    if (!p || !a) {
        return E_PARAM_INVALID;
    }
    memset(a, 0, sizeof(*a));
    a->frameID = p->frameID;
    a->isComplete = 1;
    a->hasChunk = (uint8_t)p->hasChunk;
    a->payloadMode = p->mode;
    a->width = p->width;
    a->height = p->height;
    a->pixelType = p->pixelType;
    a->timeStamp = (uint32_t)p->timeStamp;
    a->counter = p->counter;
    a->framecounter = (uint32_t)p->frameID;
    a->exposure = (float)p->exposure;
    a->gain = (float)p->gain;
    return OK;
}

API uint32_t SciCam_Payload_GetImage(void *payload, void **img)
{
    Payload *p = payload_of(payload);
    if (!p || !img) {
        return E_PARAM_INVALID;
    }
    if (p->mode != MODE_2D && p->mode != MODE_LP3D_IMAGE) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    *img = p->data;
    return OK;
}

API uint32_t SciCam_Payload_GetChunkList(void *payload, CAM_CHUNK_LIST *list)
{
    Payload *p = payload_of(payload);
    if (!p || !list) {
        return E_PARAM_INVALID;
    }
    memset(list, 0, sizeof(*list));
    if (p->hasChunk) {
        CAM_CHUNK chunks[3] = {{CHUNK_ID_EXPOSURE_TIME, 8, &p->chunkExposure},
                               {CHUNK_ID_GAIN, 8, &p->chunkGain},
                               {CHUNK_ID_TIMESTAMP, 8, &p->chunkTimeStamp}};
        memcpy(list->chunk, chunks, sizeof(chunks));
        list->count = 3;
    }
    return OK;
}

/* ---- conversion ---- */
static uint8_t bayer_at(const uint8_t *src, uint32_t w, uint32_t h, int64_t x, int64_t y)
{
    x = x < 0 ? 0 : x >= w ? w - 1 : x;
    y = y < 0 ? 0 : y >= h ? h - 1 : y;
    return src[(size_t)y * w + (size_t)x];
}

/* Demosaics an RGGB pixel: 0 takes its 2x2 cell, 1 averages each colour over the 3x3 neighbourhood. */
static void demosaic(const uint8_t *src, uint32_t w, uint32_t h, uint32_t x, uint32_t y, int algorithm, uint8_t rgb[3])
{
    if (algorithm == 0) {
        uint32_t bx = x & ~1u, by = y & ~1u;
        rgb[0] = bayer_at(src, w, h, bx, by);
        rgb[1] = (uint8_t)((bayer_at(src, w, h, bx + 1, by) + bayer_at(src, w, h, bx, by + 1) + 1) / 2);
        rgb[2] = bayer_at(src, w, h, bx + 1, by + 1);
        return;
    }
    int sum[3] = {0, 0, 0}, count[3] = {0, 0, 0};
    for (int dy = -1; dy <= 1; dy++) {
        for (int dx = -1; dx <= 1; dx++) {
            int64_t xx = (int64_t)x + dx, yy = (int64_t)y + dy;
            if (xx < 0 || yy < 0 || xx >= w || yy >= h) {
                continue;
            }
            int colour = (int)(yy & 1) + (int)(xx & 1);
            sum[colour] += src[(size_t)yy * w + (size_t)xx];
            count[colour]++;
        }
    }
    for (int i = 0; i < 3; i++) {
        rgb[i] = (uint8_t)(count[i] ? (sum[i] + count[i] / 2) / count[i] : 0);
    }
}

static uint32_t convert(const IMAGE_ATTRIBUTE *a, const uint8_t *src, int outType, uint8_t *dst, int64_t *size, int zoom, int algorithm)
{
    if (!a || !size || (algorithm != 0 && algorithm != 1)) {
        return E_PARAM_INVALID;
    }
    int in = bytes_per_pixel(a->pixelType), out = outType == PIX_MONO8 ? 1 : outType == PIX_RGB8 ? 3 : 0;
    if (!in || !out) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    uint32_t w = (uint32_t)a->width, h = (uint32_t)a->height;
    int64_t needed = (int64_t)w * h * out;
    if (!dst) {
        *size = needed;
        return OK;
    }
    if (!src) {
        return E_PARAM_INVALID;
    }
    if (*size < needed) {
        *size = needed;
        return E_INSUFFICIENT_MEMORY;
    }
    for (uint32_t y = 0; y < h; y++) {
        for (uint32_t x = 0; x < w; x++) {
            size_t i = (size_t)y * w + x;
            uint8_t rgb[3];
            int grey = -1;
            switch (a->pixelType) {
            case PIX_MONO8: grey = src[i]; break;
            case PIX_MONO12: {
                int v = src[2 * i] | (src[2 * i + 1] << 8);
                grey = zoom ? v >> 4 : (v > 255 ? 255 : v);
                break;
            }
            case PIX_BAYERRG8: demosaic(src, w, h, x, y, algorithm, rgb); break;
            default: memcpy(rgb, &src[3 * i], 3); break;
            }
            if (grey >= 0) {
                rgb[0] = rgb[1] = rgb[2] = (uint8_t)grey;
            }
            if (out == 1) {
                dst[i] = grey >= 0 ? (uint8_t)grey : (uint8_t)((77 * rgb[0] + 150 * rgb[1] + 29 * rgb[2] + 128) >> 8);
            } else {
                memcpy(&dst[3 * i], rgb, 3);
            }
        }
    }
    *size = needed;
    return OK;
}

API uint32_t SciCam_Payload_ConvertImage(const IMAGE_ATTRIBUTE *a, const uint8_t *src, int32_t outType, uint8_t *dst, int64_t *size, int32_t zoom)
{
    return convert(a, src, outType, dst, size, zoom, 0);
}

API uint32_t SciCam_Payload_ConvertImageEx(const IMAGE_ATTRIBUTE *a, const uint8_t *src, int32_t outType, uint8_t *dst, int64_t *size, int32_t zoom, int32_t algorithm)
{
    return convert(a, src, outType, dst, size, zoom, algorithm);
}

/* A FreeImage bitmap of a Mono8 or RGB8 buffer as ConvertImage lays it out (red, green, blue). */
static FIBITMAP *to_dib(const uint8_t *img, uint32_t w, uint32_t h, int pixelType)
{
    unsigned bpp = pixelType == PIX_MONO8 ? 8 : 24;
    FIBITMAP *dib = FreeImage_ConvertFromRawBits((BYTE *)img, (int)w, (int)h, (int)(w * bpp / 8), bpp, FI_RGBA_RED_MASK,
                                                 FI_RGBA_GREEN_MASK, FI_RGBA_BLUE_MASK, TRUE);
    for (uint32_t y = 0; dib && bpp == 24 && y < h; y++) {
        BYTE *line = FreeImage_GetScanLine(dib, (int)y);
        for (uint32_t x = 0; x < w; x++) {
            BYTE red = line[3 * x], blue = line[3 * x + 2];
            line[3 * x + FI_RGBA_RED] = red;
            line[3 * x + FI_RGBA_BLUE] = blue;
        }
    }
    return dib;
}

API uint32_t SciCam_Payload_SaveImage(const char *path, int32_t pixelType, const uint8_t *img, int64_t width, int64_t height)
{
    if (!path || !img || width <= 0 || height <= 0) {
        return E_PARAM_INVALID;
    }
    if (pixelType != PIX_MONO8 && pixelType != PIX_RGB8) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    lock(); /* FreeImage is set up on first use */
    unlock();
    FREE_IMAGE_FORMAT fif = FreeImage_GetFIFFromFilename(path);
    if (fif != FIF_BMP && fif != FIF_JPEG && fif != FIF_TIFF && fif != FIF_PNG) {
        return E_IMAGE_CREATE_FAILED;
    }
    FIBITMAP *dib = to_dib(img, (uint32_t)width, (uint32_t)height, pixelType);
    BOOL saved = dib && FreeImage_Save(fif, dib, path, fif == FIF_JPEG ? JPEG_QUALITYGOOD : 0);
    if (dib) {
        FreeImage_Unload(dib);
    }
    return saved ? OK : E_IMAGE_CREATE_FAILED;
}

/* ---- recording: Motion-JPEG in an AVI file ---- */
static void put32(uint8_t *b, uint32_t v)
{
    b[0] = (uint8_t)v;
    b[1] = (uint8_t)(v >> 8);
    b[2] = (uint8_t)(v >> 16);
    b[3] = (uint8_t)(v >> 24);
}

static void put16(uint8_t *b, uint16_t v)
{
    b[0] = (uint8_t)v;
    b[1] = (uint8_t)(v >> 8);
}

/* The header, up to and including the 'movi' list's fourcc; frame counts and sizes are patched at the end. */
#define AVI_HEADER_SIZE 224
#define AVI_TOTAL_FRAMES 48 /* offsets of fields patched by stop_recording */
#define AVI_STREAM_LENGTH 140
#define AVI_MOVI_SIZE 216

static void avi_header(const RECORD_INFO *r, uint32_t frames, uint32_t moviSize, uint32_t riffSize, uint8_t *b)
{
    uint32_t rate = (uint32_t)(r->frameRate * 1000 + 0.5f);
    memset(b, 0, AVI_HEADER_SIZE);
    memcpy(b, "RIFF", 4);
    put32(b + 4, riffSize);
    memcpy(b + 8, "AVI LIST", 8);
    put32(b + 16, 192);
    memcpy(b + 20, "hdrlavih", 8);
    put32(b + 28, 56);
    put32(b + 32, (uint32_t)(1e6 / r->frameRate));
    put32(b + 44, 0x10); /* has an index */
    put32(b + AVI_TOTAL_FRAMES, frames);
    put32(b + 56, 1);
    put32(b + 64, r->width);
    put32(b + 68, r->height);
    memcpy(b + 88, "LIST", 4);
    put32(b + 92, 116);
    memcpy(b + 96, "strlstrh", 8);
    put32(b + 104, 56);
    memcpy(b + 108, "vidsMJPG", 8);
    put32(b + 128, 1000);
    put32(b + 132, rate);
    put32(b + AVI_STREAM_LENGTH, frames);
    put32(b + 148, r->quality * 100);
    put16(b + 160, (uint16_t)r->width);
    put16(b + 162, (uint16_t)r->height);
    memcpy(b + 164, "strf", 4);
    put32(b + 168, 40);
    put32(b + 172, 40);
    put32(b + 176, r->width);
    put32(b + 180, r->height);
    put16(b + 184, 1);
    put16(b + 186, 24);
    memcpy(b + 188, "MJPG", 4);
    put32(b + 192, r->width * r->height * 3);
    memcpy(b + 212, "LIST", 4);
    put32(b + AVI_MOVI_SIZE, moviSize);
    memcpy(b + 220, "movi", 4);
}

/* Writes the index, patches the counts and closes the file; with the lock held. */
static void stop_recording(Dev *d)
{
    if (!d->record) {
        return;
    }
    FILE *f = d->record;
    long end = ftell(f);
    uint8_t entry[16];
    memcpy(entry, "idx1", 4);
    put32(entry + 4, d->recordFrames * 16);
    fwrite(entry, 1, 8, f);
    for (uint32_t i = 0; i < d->recordFrames; i++) {
        memcpy(entry, "00dc", 4);
        put32(entry + 4, 0x10); /* key frame */
        put32(entry + 8, d->recordIndex[2 * i]);
        put32(entry + 12, d->recordIndex[2 * i + 1]);
        fwrite(entry, 1, 16, f);
    }
    uint8_t header[AVI_HEADER_SIZE];
    avi_header(&d->recordInfo, d->recordFrames, (uint32_t)(end - AVI_HEADER_SIZE + 4), (uint32_t)(ftell(f) - 8), header);
    fseek(f, 0, SEEK_SET);
    fwrite(header, 1, AVI_HEADER_SIZE, f);
    fclose(f);
    d->record = NULL;
    free(d->recordIndex);
    d->recordIndex = NULL;
    d->recordFrames = d->recordCap = 0;
}

API uint32_t SciCam_StartRecord(void *h, RECORD_INFO info)
{
    if (info.formatType != 1 || info.quality < 1 || info.quality > 100 || info.width == 0 || info.height == 0 ||
        !(info.frameRate > 0) || !info.strFilePath) {
        return E_PARAM_INVALID;
    }
    if (info.pixelType != PIX_MONO8 && info.pixelType != PIX_RGB8) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    uint32_t ret = !d ? E_INCORRECT_INIT_OBJECT : d->record ? E_FUNCTION_CONFLICT : OK;
    if (ret == OK) {
        d->record = fopen(info.strFilePath, "wb+");
        if (!d->record) {
            ret = E_FILE_OPEN_FAILED;
        } else {
            uint8_t header[AVI_HEADER_SIZE];
            d->recordInfo = info;
            d->recordInfo.strFilePath = NULL; /* the caller's string lives only for the call */
            avi_header(&d->recordInfo, 0, 4, AVI_HEADER_SIZE - 8, header);
            fwrite(header, 1, AVI_HEADER_SIZE, d->record);
        }
    }
    unlock();
    return ret;
}

API uint32_t SciCam_InputOneFrame(void *h, void *payload)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    Payload *p = payload ? find_payload(payload) : NULL;
    uint32_t ret = !d ? E_INCORRECT_INIT_OBJECT : !d->record ? E_FUNCTION_CONFLICT : !p ? E_PARAM_INVALID : OK;
    if (ret == OK && (p->mode != MODE_2D || p->width != d->recordInfo.width || p->height != d->recordInfo.height)) {
        ret = E_IMAGE_FORMAT;
    }
    uint8_t *pixels = NULL;
    if (ret == OK) {
        IMAGE_ATTRIBUTE a = {p->width, p->height, 0, 0, 0, 0, p->pixelType, {0}};
        int64_t size = 0;
        convert(&a, p->data, d->recordInfo.pixelType, NULL, &size, 1, 0);
        pixels = malloc((size_t)size);
        ret = pixels ? convert(&a, p->data, d->recordInfo.pixelType, pixels, &size, 1, 0) : E_MEMORY_ALLOCATION;
    }
    FIMEMORY *mem = NULL;
    if (ret == OK) {
        FIBITMAP *dib = to_dib(pixels, p->width, p->height, d->recordInfo.pixelType);
        mem = FreeImage_OpenMemory(NULL, 0);
        if (!dib || !FreeImage_SaveToMemory(FIF_JPEG, dib, mem, (int)d->recordInfo.quality)) {
            ret = E_IMAGE_CREATE_FAILED;
        }
        if (dib) {
            FreeImage_Unload(dib);
        }
    }
    BYTE *jpeg = NULL;
    DWORD jpegSize = 0;
    if (ret == OK && FreeImage_AcquireMemory(mem, &jpeg, &jpegSize) && d->recordFrames == d->recordCap) {
        uint32_t cap = d->recordCap ? d->recordCap * 2 : 64;
        uint32_t *index = realloc(d->recordIndex, sizeof(uint32_t) * 2 * cap);
        if (index) {
            d->recordIndex = index;
            d->recordCap = cap;
        } else {
            ret = E_MEMORY_ALLOCATION;
        }
    }
    if (ret == OK) {
        uint8_t chunk[8];
        long pos = ftell(d->record);
        memcpy(chunk, "00dc", 4);
        put32(chunk + 4, jpegSize);
        fwrite(chunk, 1, 8, d->record);
        fwrite(jpeg, 1, jpegSize, d->record);
        if (jpegSize & 1) {
            fputc(0, d->record);
        }
        d->recordIndex[2 * d->recordFrames] = (uint32_t)(pos - (AVI_HEADER_SIZE - 4));
        d->recordIndex[2 * d->recordFrames + 1] = jpegSize;
        d->recordFrames++;
    }
    if (mem) {
        FreeImage_CloseMemory(mem);
    }
    free(pixels);
    unlock();
    return ret;
}

API uint32_t SciCam_StopRecord(void *h)
{
    lock();
    Dev *d = h ? find_dev(h) : NULL;
    uint32_t ret = !d ? E_INCORRECT_INIT_OBJECT : !d->record ? E_FUNCTION_CONFLICT : OK;
    if (ret == OK) {
        stop_recording(d);
    }
    unlock();
    return ret;
}

/* ---- laser-profile payloads ---- */
API uint32_t SciCam_LP3D_SetGrabType(void *h, int32_t mode)
{
    lock();
    Dev *d = NULL;
    uint32_t ret = open_dev(h, &d);
    if (ret == OK) {
        ret = d->cam->devType != DEV_3DLP ? E_NOT_SUPPORT : d->grabbing ? E_ALREADY_GRABBING
            : (mode < 0 || mode > 3) ? E_PARAM_INVALID : OK;
    }
    if (ret == OK) {
        d->cam->lp3dMode = mode;
    }
    unlock();
    return ret;
}

/* A laser-profile payload: unknown payload or null out -> PARAM_INVALID, another kind -> IMAGE_TYPE_NOT_SUPPORT. */
static uint32_t lp3d_payload(void *payload, const void *out, Payload **pp)
{
    *pp = payload_of(payload);
    return !*pp || !out ? E_PARAM_INVALID : (*pp)->devType != DEV_3DLP ? E_IMAGE_TYPE_NOT_SUPPORT : OK;
}

API uint32_t SciCam_Payload_LP3D_GetMeta(void *payload, LP3D_META *meta)
{
    Payload *p;
    uint32_t ret = lp3d_payload(payload, meta, &p);
    if (ret != OK) {
        return ret;
    }
    memset(meta, 0, sizeof(*meta));
    meta->version = 1;
    meta->frameId = p->frameID;
    for (uint32_t k = 0; k < p->height; k++) {
        for (uint32_t x = 0; x < p->width; x++) {
            if (p->valid[(size_t)k * p->width + x]) {
                meta->index = k;
                break;
            }
        }
    }
    meta->finished = 1;
    meta->depthBit = 16;
    meta->pointCount = (uint16_t)p->width;
    return OK;
}

API uint32_t SciCam_Payload_LP3D_GetImage(void *payload, void **img)
{
    Payload *p;
    uint32_t ret = lp3d_payload(payload, img, &p);
    if (ret != OK) {
        return ret;
    }
    if (p->mode != MODE_LP3D_IMAGE) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    *img = p->data;
    return OK;
}

API uint32_t SciCam_Payload_LP3D_GetPointCounts(void *payload, int64_t *count)
{
    Payload *p;
    uint32_t ret = lp3d_payload(payload, count, &p);
    if (ret != OK) {
        return ret;
    }
    *count = (int64_t)p->width * p->height;
    return OK;
}

API uint32_t SciCam_Payload_LP3D_GetContour(void *payload, int32_t dataType, void *contour, const int32_t *invalidValue)
{
    Payload *p;
    uint32_t ret = lp3d_payload(payload, contour, &p);
    if (ret != OK) {
        return ret;
    }
    if (p->mode == MODE_LP3D_IMAGE || (dataType != 4 && dataType != 2)) { /* INT or USHORT */
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    int32_t invalid = invalidValue ? *invalidValue : 0;
    const uint16_t *heights = (const uint16_t *)p->data;
    for (size_t i = 0; i < (size_t)p->width * p->height; i++) {
        int32_t v = p->valid[i] ? heights[i] : invalid;
        if (dataType == 4) {
            ((int32_t *)contour)[i] = v;
        } else {
            ((uint16_t *)contour)[i] = (uint16_t)v;
        }
    }
    return OK;
}

API uint32_t SciCam_Payload_LP3D_GetGray(void *payload, uint8_t *gray)
{
    Payload *p;
    uint32_t ret = lp3d_payload(payload, gray, &p);
    if (ret != OK) {
        return ret;
    }
    memcpy(gray, p->gray, (size_t)p->width * p->height);
    return OK;
}

/* ---- structured-light payloads ---- */
API uint32_t SciCam_Payload_SL3D_GetMeta(void *payload, SL3D_META *meta)
{
    Payload *p = payload_of(payload);
    if (!p || !meta) {
        return E_PARAM_INVALID;
    }
    if (p->devType != DEV_3DSL) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    memset(meta, 0, sizeof(*meta));
    meta->deviceType = 2; /* striped */
    meta->version = 1;
    meta->frameId = (uint32_t)p->frameID;
    meta->finished = 1;
    return OK;
}

API uint32_t SciCam_Payload_SL3D_GetData(void *payload, int32_t target, SL3D_DATA *out)
{
    Payload *p = payload_of(payload);
    if (!p || !out) {
        return E_PARAM_INVALID;
    }
    if (p->devType != DEV_3DSL || (target != 0 && (target < 10 || target > 12))) {
        return E_IMAGE_TYPE_NOT_SUPPORT;
    }
    memset(out, 0, sizeof(*out));
    out->deviceType = 2;
    out->imageType = target;
    out->imageNum = 1;
    out->calculated = 1;
    out->width = p->width;
    out->height = p->height;
    out->channel = 1;
    if (target == 10) {
        const float *range = (const float *)p->data;
        size_t n = (size_t)p->width * p->height;
        out->pixelFormat = PIX_COORD3D_C32F;
        out->step = 4;
        out->dataType = 5; /* FLOAT */
        out->data = p->data;
        SL3D_3DDATA_INFO *info = &out->RangeImageInfo;
        info->minValue = info->maxValue = n ? range[0] : 0;
        for (size_t i = 0; i < n; i++) {
            info->minValue = range[i] < info->minValue ? range[i] : info->minValue;
            info->maxValue = range[i] > info->maxValue ? range[i] : info->maxValue;
        }
        info->resolutionX = info->resolutionY = 0.1;
        info->resolutionZ = 0.001;
        info->offsetX = -0.05 * p->width;
        info->offsetY = -0.05 * p->height;
    } else {
        out->pixelFormat = PIX_MONO8;
        out->step = 1;
        out->dataType = 0; /* UCHAR */
        out->data = target == 12 ? p->right : p->left;
    }
    return OK;
}
