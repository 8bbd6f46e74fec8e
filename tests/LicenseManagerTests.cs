/*
 * Exercises LicenseManager against a certificate store kept as folders under a root directory,
 * where a certificate is a folder inside MY that holds a subject file. WithCertificate adds one
 * such certificate for the length of a single test. The tests cover three store states: no
 * matching certificate, a certificate of another subject, and a matching one without licence data.
 * They also check how RequireAttribute and VerifyProducts report through VerificationFailed and
 * VerificationMessage.
 */
using System;
using System.IO;
using System.Linq;
using ObtaVio.Licensing;
using Xunit;

/// <summary>
/// LicenseManager over the store of the crypt32 stand-in (stubs/crypt32); no certificate here
/// holds licence data, and each test removes what it adds.
/// </summary>
public class LicenseManagerTests
{
    /// <summary>
    /// CRYPT32_STORE overrides the store root; otherwise the store lies in .crypt32 under HOME.
    /// </summary>
    private static readonly String Root = Environment.GetEnvironmentVariable("CRYPT32_STORE")
        ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".crypt32");

    private static void WithCertificate(String subject, Action test)
    {
        var folder = Path.Combine(Root, "MY", Guid.NewGuid().ToString());
        // Only directories missing before the test are recorded, deepest first, so cleanup removes
        // just what the test created; with no store at all the list is folder, MY, Root.
        var created = new[] { Root, Path.Combine(Root, "MY"), folder }.Where(d => !Directory.Exists(d)).Reverse().ToList();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "subject"), subject + "\n");
        try
        {
            test();
        }
        finally
        {
            // Only the certificate folder is deleted recursively, since it holds the subject file;
            // MY and the root are deleted non-recursively and would throw if anything else were
            // left in them.
            created.ForEach(d => Directory.Delete(d, d == folder));
        }
    }

    [Fact]
    public void NoCertificateForTheCompanyGivesNoLicenses()
    {
        var manager = new LicenseManager(CompanyNames.ObtaVio);

        Assert.Empty(manager.Licenses);
        Assert.False(manager.IsValidLicense);
    }

    [Fact]
    public void CertificateOfAnotherSubjectIsPassedOver()
    {
        WithCertificate("CN=" + CompanyNames.SolneLio, () => Assert.Empty(new LicenseManager(CompanyNames.ObtaVio).Licenses));
    }

    [Fact]
    public void CertificateOfTheCompanyWithoutLicenseDataThrows()
    {
        WithCertificate("CN=" + CompanyNames.ObtaVio, () => Assert.Throws<Exception>(() => new LicenseManager(CompanyNames.ObtaVio)));
    }

    [Fact]
    public void RequireAttributeThatNoLicenseHoldsRaisesVerificationFailed()
    {
        var manager = new LicenseManager(CompanyNames.ObtaVio);
        String raised = null;
        manager.VerificationFailed += (sender, reason) => raised = reason;

        manager.RequireAttribute(Attributes.Shutter);

        Assert.Equal("Could not find any liceses with the requested attribute", raised);
        Assert.Equal(raised, manager.VerificationMessage);
        Assert.False(manager.IsValidLicense);
    }

    [Fact]
    public void VerifyProductsWithNoLicensesRaisesNothing()
    {
        var manager = new LicenseManager(CompanyNames.ObtaVio);
        // The handler fails the test if VerificationFailed is raised at all.
        manager.VerificationFailed += (sender, reason) => Assert.Fail(reason);

        manager.VerifyProducts();

        Assert.Equal("", manager.VerificationMessage);
    }
}
