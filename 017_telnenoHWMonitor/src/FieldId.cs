/*
 * Named integer identifier for the Position field, shared as a constant.
 */
namespace telneno.HWMonitor
{
    public static  class FieldId
    {
        public const int Position = 1021;
    }
}
