/*
 * 触控矫正辅助库：把各触控点的按下、移动和抬起合成为平移、缩放和旋转的操作事件，
 * 通过TouchWin32中定义的三个回调通知调用层。坐标以调用层给出的单位返回。
 */
#include <math.h>
#include <stdlib.h>

#ifdef _WIN32
#include <windows.h>
#define HELPER_API __declspec(dllexport)
#define HELPER_CALL __stdcall
#else
#include <time.h>
#define HELPER_API __attribute__((visibility("default")))
#define HELPER_CALL
#endif

#define MAX_MANIPULATORS 10
#define PI 3.14159265358979323846

typedef void (HELPER_CALL *OnManipulationStarted)(float x, float y);
typedef void (HELPER_CALL *OnManipulationDelta)(
    float x, float y,
    float translationDeltaX, float translationDeltaY,
    float scaleDelta, float expansionDelta,
    float rotationDelta, float cumulativeTranslationX,
    float cumulativeTranslationY, float cumulativeScale,
    float cumulativeExpansion, float cumulativeRotation,
    float verlocityX, float verlocityY);
typedef void (HELPER_CALL *OnManipulationCompleted)(float x, float y, float cumulativeTranslationX,
                                                    float cumulativeTranslationY, float cumulativeScale,
                                                    float cumulativeExpansion, float cumulativeRotation);

typedef struct
{
    int id;
    float x, y;
} Manipulator;

typedef struct
{
    OnManipulationStarted started;
    OnManipulationDelta delta;
    OnManipulationCompleted completed;
    Manipulator manipulators[MAX_MANIPULATORS];
    int count;
    float translationX, translationY, scale, expansion, rotation;   //累计值
    double lastTime;    //上次按下或滑动事件的时间（毫秒）
} ManipulationHelper;

/* 各触控点的质心、到质心的平均距离和各点绕质心的角度 */
typedef struct
{
    float x, y, distance;
    double angles[MAX_MANIPULATORS];
} Shape;

static double NowMilliseconds(void)
{
#ifdef _WIN32
    return (double)GetTickCount64();
#else
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1000000.0;
#endif
}

static int FindManipulator(ManipulationHelper *helper, int id)
{
    int i;
    for (i = 0; i < helper->count; i++)
        if (helper->manipulators[i].id == id) return i;
    return -1;
}

static Shape MeasureShape(ManipulationHelper *helper)
{
    Shape shape = { 0 };
    int i;
    for (i = 0; i < helper->count; i++)
    {
        shape.x += helper->manipulators[i].x / helper->count;
        shape.y += helper->manipulators[i].y / helper->count;
    }
    for (i = 0; i < helper->count; i++)
    {
        float dx = helper->manipulators[i].x - shape.x, dy = helper->manipulators[i].y - shape.y;
        shape.distance += sqrtf(dx * dx + dy * dy) / helper->count;
        shape.angles[i] = atan2(dy, dx) * 180 / PI;
    }
    return shape;
}

HELPER_API void *HELPER_CALL RegisterWnd(void *hWnd, OnManipulationStarted started,
                                         OnManipulationDelta delta, OnManipulationCompleted completed)
{
    ManipulationHelper *helper = calloc(1, sizeof(ManipulationHelper));
    if (helper == NULL) return NULL;
    helper->started = started;
    helper->delta = delta;
    helper->completed = completed;
    helper->scale = 1;
#ifdef _WIN32
    RegisterTouchWindow((HWND)hWnd, 0);
#endif
    return helper;
}

HELPER_API void HELPER_CALL ProcessDown(ManipulationHelper *helper, int manipulatorId, float x, float y)
{
    int i = FindManipulator(helper, manipulatorId);
    if (i < 0)
    {
        if (helper->count == MAX_MANIPULATORS) return;
        i = helper->count++;
        helper->manipulators[i].id = manipulatorId;
    }
    helper->manipulators[i].x = x;
    helper->manipulators[i].y = y;
    helper->lastTime = NowMilliseconds();
    if (helper->count == 1)
    {
        helper->translationX = helper->translationY = helper->expansion = helper->rotation = 0;
        helper->scale = 1;
        helper->started(x, y);
    }
}

HELPER_API void HELPER_CALL ProcessMove(ManipulationHelper *helper, int manipulatorId, float x, float y)
{
    int i = FindManipulator(helper, manipulatorId);
    Shape before, after;
    float translationDeltaX, translationDeltaY, scaleDelta = 1, expansionDelta = 0, rotationDelta = 0;
    double now, elapsed;
    if (i < 0) return;

    before = MeasureShape(helper);
    helper->manipulators[i].x = x;
    helper->manipulators[i].y = y;
    after = MeasureShape(helper);

    translationDeltaX = after.x - before.x;
    translationDeltaY = after.y - before.y;
    if (helper->count > 1)
    {
        double turn = 0;
        if (before.distance > 0) scaleDelta = after.distance / before.distance;
        expansionDelta = after.distance - before.distance;
        for (i = 0; i < helper->count; i++)
        {
            double angle = after.angles[i] - before.angles[i];
            while (angle > 180) angle -= 360;
            while (angle <= -180) angle += 360;
            turn += angle;
        }
        rotationDelta = (float)(turn / helper->count);
    }

    helper->translationX += translationDeltaX;
    helper->translationY += translationDeltaY;
    helper->scale *= scaleDelta;
    helper->expansion += expansionDelta;
    helper->rotation += rotationDelta;

    now = NowMilliseconds();
    elapsed = now - helper->lastTime;
    if (elapsed < 1) elapsed = 1;
    helper->lastTime = now;

    helper->delta(after.x, after.y, translationDeltaX, translationDeltaY, scaleDelta, expansionDelta,
                  rotationDelta, helper->translationX, helper->translationY, helper->scale,
                  helper->expansion, helper->rotation,
                  (float)(translationDeltaX / elapsed), (float)(translationDeltaY / elapsed));
}

HELPER_API void HELPER_CALL ProcessUp(ManipulationHelper *helper, int manipulatorId, float x, float y)
{
    int i = FindManipulator(helper, manipulatorId);
    if (i < 0) return;
    helper->manipulators[i] = helper->manipulators[--helper->count];
    if (helper->count == 0)
        helper->completed(x, y, helper->translationX, helper->translationY, helper->scale,
                          helper->expansion, helper->rotation);
}
