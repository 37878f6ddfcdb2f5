/*
 * Carries registration input: user name, password with its confirmation, driver ID and control
 * number.
 */
namespace PelnoVo.Classes
{
    public class RegisterData
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public int DriverID { get; set; }
        public int ControlNo { get; set; }
    }
}
