/*
 * Holds a single access_token string and nothing else.
 */
namespace PelnoVo.Classes
{
    public class SignOnData
    {
        public string access_token { get; set; }
    }
}
