/*
 * Request body carrying a company code under the property name companyCode.
 */
namespace fenrator.Models;

public class CompanyCodePost
{
    public string companyCode { get; set; }
}
