// Exported C interface of the native Imaging library (called from C# by DllImport("Imaging.dll"), Cdecl).
#pragma once

#include <cstdint>
#include <opencv2/core.hpp>

#if defined(_WIN32)
#define IMAGING_API extern "C" __declspec(dllexport)
#define IMAGING_CALL __cdecl
#else
#define IMAGING_API extern "C" __attribute__((visibility("default")))
#define IMAGING_CALL
#endif

typedef void(IMAGING_CALL *ExceptionThrowedCallback)(const char *message);

inline void ReportError(ExceptionThrowedCallback callback, const char *message)
{
    if (callback != nullptr)
    {
        callback(message);
    }
}

// Fills the size data the C# CVImage constructor takes.
inline void GetMatData(const cv::Mat *mat, int *height, int *width, int *step, int *channels)
{
    *height = mat->rows;
    *width = mat->cols;
    *step = static_cast<int>(mat->step[0]);
    *channels = mat->channels();
}
