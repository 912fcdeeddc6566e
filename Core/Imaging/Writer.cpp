// Video file writer: cv::VideoWriter plus an error callback (C# Core.Wrapper.VideoWriterWrapper).
#include "Imaging.h"

#include <opencv2/core.hpp>
#include <opencv2/videoio.hpp>

struct Writer
{
    cv::VideoWriter writer;
    cv::Size frameSize;
    ExceptionThrowedCallback errorCallback = nullptr;
};

IMAGING_API Writer *IMAGING_CALL CreateVideoWriter()
{
    return new Writer();
}

IMAGING_API bool IMAGING_CALL OpenVideoWriter(Writer *writer, const char *fileName, int fourcc, double fps, int width, int height, bool isColor)
{
    if (writer == nullptr || fileName == nullptr)
    {
        return false;
    }
    try
    {
        writer->frameSize = cv::Size(width, height);
        return writer->writer.open(fileName, fourcc, fps, writer->frameSize, isColor);
    }
    catch (const cv::Exception &e)
    {
        ReportError(writer->errorCallback, e.what());
        return false;
    }
}

IMAGING_API Writer *IMAGING_CALL CreateVideoWriterWithParams(const char *fileName, int fourcc, double fps, int width, int height, bool isColor)
{
    Writer *writer = new Writer();
    OpenVideoWriter(writer, fileName, fourcc, fps, width, height, isColor);
    return writer;
}

IMAGING_API bool IMAGING_CALL SetVideoWriterErrorCallback(Writer *writer, ExceptionThrowedCallback callback)
{
    if (writer == nullptr)
    {
        return false;
    }
    writer->errorCallback = callback;
    return true;
}

IMAGING_API bool IMAGING_CALL DisposeVideoWriter(Writer *writer)
{
    if (writer == nullptr)
    {
        return false;
    }
    delete writer;
    return true;
}

IMAGING_API bool IMAGING_CALL IsOpenVideoWriter(Writer *writer)
{
    return writer != nullptr && writer->writer.isOpened();
}

// False when the writer is not open or the frame has another size than the file.
IMAGING_API bool IMAGING_CALL WriteFrame(Writer *writer, cv::Mat *mat)
{
    if (writer == nullptr || mat == nullptr || !writer->writer.isOpened())
    {
        return false;
    }
    if (mat->size() != writer->frameSize)
    {
        ReportError(writer->errorCallback, "WriteFrame: the frame size differs from the video size");
        return false;
    }
    try
    {
        writer->writer.write(*mat);
        return true;
    }
    catch (const cv::Exception &e)
    {
        ReportError(writer->errorCallback, e.what());
        return false;
    }
}

IMAGING_API bool IMAGING_CALL ReleaseVideoWriter(Writer *writer)
{
    if (writer == nullptr)
    {
        return false;
    }
    try
    {
        writer->writer.release();
        return true;
    }
    catch (const cv::Exception &e)
    {
        ReportError(writer->errorCallback, e.what());
        return false;
    }
}

IMAGING_API int IMAGING_CALL Fourcc(Writer *, char c1, char c2, char c3, char c4)
{
    return cv::VideoWriter::fourcc(c1, c2, c3, c4);
}
