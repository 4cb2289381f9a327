/*
 * Guest field used to build a login or password; Automatic is the zero default.
 */
namespace RaldeNo.Services.Core.Entities
{
    public enum LoginPasswordType
    {
        Automatic,
        Apartment,
        Name,
        Surname,
        Code,
        NameAndSurname,
        Cpf,
        Email,
        Phone
    }
}
