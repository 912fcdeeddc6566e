// Native images: the cv::Mat behind C# Core.Image.CVImage and the encoder of Core.Image.ImageEncoder.
#include "Imaging.h"

#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/imgcodecs.hpp>

typedef std::vector<uchar> EncodedImage;

IMAGING_API cv::Mat *IMAGING_CALL ReadImageFile(const char *fileName)
{
    if (fileName == nullptr)
    {
        return nullptr;
    }
    try
    {
        cv::Mat image = cv::imread(fileName, cv::IMREAD_COLOR);
        return image.empty() ? nullptr : new cv::Mat(image);
    }
    catch (const cv::Exception &)
    {
        return nullptr;
    }
}

IMAGING_API bool IMAGING_CALL GetMatInfo(cv::Mat *mat, int *height, int *width, int *step, int *channels)
{
    if (mat == nullptr)
    {
        return false;
    }
    GetMatData(mat, height, width, step, channels);
    return true;
}

IMAGING_API bool IMAGING_CALL ReleaseMat(cv::Mat *mat)
{
    if (mat == nullptr)
    {
        return false;
    }
    delete mat;
    return true;
}

// JPEG of the image at quality 0..100.
IMAGING_API EncodedImage *IMAGING_CALL EncodeImage(cv::Mat *mat, int quality, int32_t *succeeded)
{
    *succeeded = 0;
    if (mat == nullptr || mat->empty())
    {
        return nullptr;
    }
    try
    {
        EncodedImage *encoded = new EncodedImage();
        if (!cv::imencode(".jpg", *mat, *encoded, {cv::IMWRITE_JPEG_QUALITY, quality}))
        {
            delete encoded;
            return nullptr;
        }
        *succeeded = 1;
        return encoded;
    }
    catch (const cv::Exception &)
    {
        return nullptr;
    }
}

IMAGING_API cv::Mat *IMAGING_CALL DecodeImage(EncodedImage *encoded, int32_t *succeeded)
{
    *succeeded = 0;
    if (encoded == nullptr || encoded->empty())
    {
        return nullptr;
    }
    try
    {
        cv::Mat image = cv::imdecode(*encoded, cv::IMREAD_UNCHANGED);
        if (image.empty())
        {
            return nullptr;
        }
        *succeeded = 1;
        return new cv::Mat(image);
    }
    catch (const cv::Exception &)
    {
        return nullptr;
    }
}

// The bytes of an encoded image (valid until ReleaseEncodedImage).
IMAGING_API const uchar *IMAGING_CALL GetEncodedImageData(EncodedImage *encoded, int *length)
{
    if (encoded == nullptr)
    {
        *length = 0;
        return nullptr;
    }
    *length = static_cast<int>(encoded->size());
    return encoded->data();
}

IMAGING_API bool IMAGING_CALL ReleaseEncodedImage(EncodedImage *encoded)
{
    if (encoded == nullptr)
    {
        return false;
    }
    delete encoded;
    return true;
}
