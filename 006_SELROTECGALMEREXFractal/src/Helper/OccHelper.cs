/*
 * Maps a nullable boolean result to a three-way status, so a missing value is neither a pass nor a
 * fail.
 */
namespace SELROTEC.GALMEREX.Fractal.Helper
{
    public class OccHelper
    {
        public enum InstrumentalStatus
        {
            OK,
            NOK,
            GreyArea
        }

        /// <summary>
        /// Null gives GreyArea, false gives NOK and true gives OK.
        /// </summary>
        public static InstrumentalStatus GetStatus(bool? result)
        {
            if (!result.HasValue)
            {
                return InstrumentalStatus.GreyArea;
            }
            if (result.Value == false)
            {
                return InstrumentalStatus.NOK;
            }
            return InstrumentalStatus.OK;
        }
    }
}
