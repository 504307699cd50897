/*
 * Direction labels and float pi and two pi shared by the solver code.
 */
namespace Content.Scritps.MediaPipe
{
    public class Constants
    {
        public const string RIGHT = "Right";
        public const string LEFT = "Left";
        public const float PI = 3.1415927f;
        public const float TWO_PI = PI * 2f;
    }
}
