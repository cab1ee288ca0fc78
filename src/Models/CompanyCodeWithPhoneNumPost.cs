/*
 * Request body pairing a company code with a mobile number string.
 */
namespace fenrator.Models;

public class CompanyCodeWithPhoneNumPost
{
    public string companyCode { get; set; }
    public string mobileNum { get; set; }
}
