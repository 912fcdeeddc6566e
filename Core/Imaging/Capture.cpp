// Camera / video file reader: cv::VideoCapture plus an error callback (C# MainView.Wrapper.VideoCaptureWrapper).
#include "Imaging.h"

#include <cctype>
#include <cstdlib>
#include <cstring>
#include <opencv2/core.hpp>
#include <opencv2/videoio.hpp>

struct Camera
{
    cv::VideoCapture capture;
    ExceptionThrowedCallback errorCallback = nullptr;
};

// Returns the new Mat with its size data, or nullptr (and frees it) when nothing was read.
static cv::Mat *ToResult(cv::Mat *mat, bool isOk, int *height, int *width, int *step, int *channels)
{
    if (!isOk || mat->empty())
    {
        delete mat;
        return nullptr;
    }
    GetMatData(mat, height, width, step, channels);
    return mat;
}

IMAGING_API Camera *IMAGING_CALL CreateCamera()
{
    return new Camera();
}

IMAGING_API bool IMAGING_CALL SetCameraErrorCallback(Camera *camera, ExceptionThrowedCallback callback)
{
    if (camera == nullptr)
    {
        return false;
    }
    camera->errorCallback = callback;
    return true;
}

IMAGING_API bool IMAGING_CALL DisposeCamera(Camera *camera)
{
    if (camera == nullptr)
    {
        return false;
    }
    delete camera;
    return true;
}

IMAGING_API bool IMAGING_CALL OpenCameraIndex(Camera *camera, int index)
{
    if (camera == nullptr)
    {
        return false;
    }
    try
    {
        return camera->capture.open(index);
    }
    catch (const cv::Exception &e)
    {
        ReportError(camera->errorCallback, e.what());
        return false;
    }
}

// A URL, a file, or a string of digits meaning a device index.
IMAGING_API bool IMAGING_CALL OpenCameraString(Camera *camera, const char *source)
{
    if (camera == nullptr || source == nullptr || *source == '\0')
    {
        return false;
    }
    try
    {
        bool isIndex = true;
        for (const char *c = source; *c != '\0'; c++)
        {
            isIndex = isIndex && std::isdigit(static_cast<unsigned char>(*c));
        }
        if (isIndex && std::strlen(source) < 9)
        {
            return camera->capture.open(std::atoi(source));
        }
        return camera->capture.open(source);
    }
    catch (const cv::Exception &e)
    {
        ReportError(camera->errorCallback, e.what());
        return false;
    }
}

IMAGING_API bool IMAGING_CALL CameraIsOpened(Camera *camera)
{
    return camera != nullptr && camera->capture.isOpened();
}

// rotation: a cv::RotateFlags value, -1 for none.
IMAGING_API cv::Mat *IMAGING_CALL ReadCameraImage(Camera *camera, int *height, int *width, int *step, int *channels, int rotation)
{
    if (camera == nullptr)
    {
        return nullptr;
    }
    cv::Mat *mat = new cv::Mat();
    try
    {
        bool isOk = camera->capture.read(*mat);
        if (isOk && rotation >= 0 && !mat->empty())
        {
            cv::Mat rotated;
            cv::rotate(*mat, rotated, rotation);
            *mat = rotated;
        }
        return ToResult(mat, isOk, height, width, step, channels);
    }
    catch (const cv::Exception &e)
    {
        delete mat;
        ReportError(camera->errorCallback, e.what());
        return nullptr;
    }
}

IMAGING_API cv::Mat *IMAGING_CALL ReadImageFromIndex(Camera *camera, int *height, int *width, int *step, int *channels, double index)
{
    // before the first frame, as past the last one, there is nothing to read
    if (camera == nullptr || index < 0)
    {
        return nullptr;
    }
    cv::Mat *mat = new cv::Mat();
    try
    {
        bool isOk = camera->capture.set(cv::CAP_PROP_POS_FRAMES, index) && camera->capture.read(*mat);
        return ToResult(mat, isOk, height, width, step, channels);
    }
    catch (const cv::Exception &e)
    {
        delete mat;
        ReportError(camera->errorCallback, e.what());
        return nullptr;
    }
}

IMAGING_API cv::Mat *IMAGING_CALL Retrive(Camera *camera, int *height, int *width, int *step, int *channels, int flag)
{
    if (camera == nullptr)
    {
        return nullptr;
    }
    cv::Mat *mat = new cv::Mat();
    try
    {
        bool isOk = camera->capture.retrieve(*mat, flag);
        return ToResult(mat, isOk, height, width, step, channels);
    }
    catch (const cv::Exception &e)
    {
        delete mat;
        ReportError(camera->errorCallback, e.what());
        return nullptr;
    }
}

IMAGING_API bool IMAGING_CALL Grab(Camera *camera)
{
    if (camera == nullptr)
    {
        return false;
    }
    try
    {
        return camera->capture.grab();
    }
    catch (const cv::Exception &e)
    {
        ReportError(camera->errorCallback, e.what());
        return false;
    }
}

IMAGING_API bool IMAGING_CALL SetPosition(Camera *camera, int64_t frameIndex)
{
    if (camera == nullptr)
    {
        return false;
    }
    try
    {
        return camera->capture.set(cv::CAP_PROP_POS_FRAMES, static_cast<double>(frameIndex));
    }
    catch (const cv::Exception &e)
    {
        ReportError(camera->errorCallback, e.what());
        return false;
    }
}

IMAGING_API bool IMAGING_CALL GetVideoInfos(Camera *camera, int64_t *frameCount, double *fps)
{
    if (camera == nullptr || !camera->capture.isOpened())
    {
        return false;
    }
    *frameCount = static_cast<int64_t>(camera->capture.get(cv::CAP_PROP_FRAME_COUNT));
    *fps = camera->capture.get(cv::CAP_PROP_FPS);
    return true;
}

IMAGING_API bool IMAGING_CALL ReleaseCamera(Camera *camera)
{
    if (camera == nullptr)
    {
        return false;
    }
    camera->capture.release();
    return true;
}
