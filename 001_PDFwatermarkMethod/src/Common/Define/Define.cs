/*
 * Holds the constant sets for the watermark tool: watermark kind (text 1, image 2), nine-way
 * placement, image rotation and flips, compression mode and output DPI. The IMAGEDPI2 values are
 * the DPI numbers themselves, so casting one to float gives the resolution directly.
 */
namespace Common.Define
{
    public enum EnumWatermarkType2
    {
        WATERMAEK_TYPE_TEXT = 1, // 水印类型
        WATERMAEK_TYPE_IMAGE = 2,
    }

    public enum EnumWatermarkPos2
    {
        /// <summary>
        /// These members have no explicit values, so they count up from 0. WATERMAEK_POS_n
        /// therefore equals n, and positions 1 to 9 line up with the table; POS_0 holds 0, which
        /// the table does not list.
        /// </summary>
        WATERMAEK_POS_0,   // '左上'=1, '中上'=2, '右上'=3, '左中'=4, '中间'=5, '右中'=6, '左下'=7, '中下'=8, '右下'=9
        WATERMAEK_POS_1,
        WATERMAEK_POS_2,
        WATERMAEK_POS_3,
        WATERMAEK_POS_4,
        WATERMAEK_POS_5,
        WATERMAEK_POS_6,
        WATERMAEK_POS_7,
        WATERMAEK_POS_8,
        WATERMAEK_POS_9
    }

    public enum EnumImgRotate2
    {
        ROTATE_0 = 0,
        ROTATE_90 = 1,
        ROTATE_180 = 2,
        ROTATE_270 = 3,
        ROTATE_HORI = 4,
        ROTATE_VERT = 5

    }

    public enum CompressType2
    {
        COMPRESS_TYPE_CLARITY = 0,  // 压缩图片不改变大小
        COMPRESS_TYPE_NORMAL = 1,   // 保持比例压缩
        COMPRESS_TYPE_CONDENSE = 2  // 强制按输出大小压缩
    }

    public enum IMAGEDPI2
    {
        IMAGE_DPI_72 = 72,  // DPI
        IMAGE_DPI_96 = 96,
        IMAGE_DPI_100 = 100,
        IMAGE_DPI_150 = 150
    }
}
