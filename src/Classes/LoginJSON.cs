/*
 * Carries one localDateTime string, kept as text rather than a DateTime.
 */
namespace PelnoVo.Classes
{
    public class LoginJSON
    {
        public string localDateTime { get; set; }
    }
}
