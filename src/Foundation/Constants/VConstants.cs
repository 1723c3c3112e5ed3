/*
 * Named constant values; the only one here is the normal business status.
 */
namespace ZalveLix.Foundation.Constants
{
    public static class VConstants
    {
        /// <summary>
        /// 云机业务状态：正常（businessStatus）。
        /// </summary>
        public const int PHONE_STATUS_NORMAL = 0;
    }
}
