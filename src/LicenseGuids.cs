/*
 * Defines the attribute ids that licenses are tested against. Each LicenseAttribute pairs a GUID,
 * parsed once from its string when created, with an optional display name. Attributes exposes a
 * fixed set of them as static fields for calls such as LicenseManager.HasAttribute, which compares
 * the GUID with each license's Attributes list and ignores the name.
 */
using System;

namespace ObtaVio.Licensing
{
    /// <summary>
    /// Matching uses AttributeId alone; Name is only a label and plays no part in comparisons.
    /// </summary>
    public class LicenseAttribute
    {
        public string Name { get; set; }
        public Guid AttributeId { get; set; }

        /// <summary>
        /// Guid.Parse throws a FormatException for a malformed string and accepts upper- or
        /// lower-case hex, so both spellings give equal ids. Name stays null when it is left out.
        /// </summary>
        public LicenseAttribute(String attributeId, String name = null)
        {
            AttributeId = Guid.Parse(attributeId);
            Name = name;
        }
    }

    /// <summary>
    /// All fields are built together the first time Attributes is touched. If any id string failed
    /// to parse, that first access would throw a TypeInitializationException and every member of
    /// the class would then be unusable.
    /// </summary>
    public static class Attributes
    {

        /// <summary>
        /// Field names and labels differ in places, such as HMD labelled SteamVR; code refers to
        /// the field, while anything shown to users would come from the label.
        /// </summary>
        public static readonly LicenseAttribute Projection = new LicenseAttribute("09DB0049-56CA-9404-6A66-2C71C13E599D", "Projection");

        public static readonly LicenseAttribute Shutter = new LicenseAttribute("89000896-1B3F-483C-9D02-F3BD55418B6F", "Shutter");

        public static readonly LicenseAttribute AnaglyphCyanRed = new LicenseAttribute("18A57D67-CABC-48CB-8D59-4E7B96966991", "Red & Cyan Anaglyph");

        public static readonly LicenseAttribute AnaglyphBlueYellow = new LicenseAttribute("893154E7-CDEA-49FD-8A15-36D7E63BA25C", "Blue & Yellow Anaglyph");

        public static readonly LicenseAttribute OpenASD = new LicenseAttribute("A2EC8C3B-5526-4BE6-9BC3-96288E36B0BA", "OpenASD");

        public static readonly LicenseAttribute IZ3D = new LicenseAttribute("B4EC8C3B-5526-4BE7-9BC3-96288E36ABBA", "IZ3D");

        public static readonly LicenseAttribute SBSFull = new LicenseAttribute("A3EC7234-5527-4BE7-9BC3-96288E361C45", "Side by Side Full Resolution");

        public static readonly LicenseAttribute SBSHalf = new LicenseAttribute("A3EC7234-5528-ACBB-9BC3-97288E361C46", "Side by Side Half Resolution");

        public static readonly LicenseAttribute moreStereo = new LicenseAttribute("E853EB95-FA00-4283-95D7-89D9E0391DBE", "moreStereo");

        public static readonly LicenseAttribute Mono = new LicenseAttribute("09DB0049-56CA-9404-6A66-2C71C13E599D", "Mono");

        public static readonly LicenseAttribute Hololens = new LicenseAttribute("0734EFD4-A3EC-4846-879B-94C1295BEC61", "Hololens");

        public static readonly LicenseAttribute Infitec = new LicenseAttribute("00C1E849-4976-400D-9451-68BCF9A23560", "Infitech");

        public static readonly LicenseAttribute NVision = new LicenseAttribute("B3EC7225-5528-ACBE-9BC5-27288E361C26", "nVision");

        public static readonly LicenseAttribute GeoCorrection = new LicenseAttribute("F124EE9A-43F2-4135-A4E4-E1651DC70228", "Geo correction");

        /// <summary>
        /// Written in lower case; it parses to the same Guid as the upper-case form, so license
        /// data may use either.
        /// </summary>
        public static readonly LicenseAttribute Global3D = new LicenseAttribute("3bf0491c-3631-43a8-8caf-e667eec1ecbd", "3D Global");

        public static readonly LicenseAttribute UntrackedStereo = new LicenseAttribute("53c39e14-63c2-4736-92f9-092e2b3f180e", "Untracked Stereo 3D");

        public static readonly LicenseAttribute BetaFeature = new LicenseAttribute("D5EC7252-2222-2222-2222-AB251C422120", "Beta");

        public static readonly LicenseAttribute RNDFeature = new LicenseAttribute("D5EC7252-3333-3333-3333-AB251C422120", "R&D");

        /// <summary>
        /// Created without a name, so its Name is null, and anything that displays names has to
        /// handle that.
        /// </summary>
        public static readonly LicenseAttribute WebTv = new LicenseAttribute("C4EC7234-5621-4BE7-9AC3-96288E363F2C");

        public static readonly LicenseAttribute moreViz = new LicenseAttribute("41F91F24-49D5-D299-4FBE-108EF7197682", "moreViz");

        public static readonly LicenseAttribute QuadBuffer = new LicenseAttribute("0ACA2B84-E82B-404C-888F-174E3FEE41CE", "Quad Buffer");

        public static readonly LicenseAttribute HMD = new LicenseAttribute("D252D30D-9BE9-C545-7131-263ABC9476E1", "SteamVR");

        public static readonly LicenseAttribute moreVizOpenVR = new LicenseAttribute("95D66977-6C7D-2604-504D-5D163C441BCA", "OpenVR");

        public static readonly LicenseAttribute Reseller = new LicenseAttribute("F892B242-01A7-A530-843F-41E73F82DC70", "Reseller");

        public static readonly LicenseAttribute ZLink = new LicenseAttribute("FE129B26-2D54-458C-8DD0-A5C360052DA0", "ZLink");

        public static readonly LicenseAttribute ViosoQuadBuffer = new LicenseAttribute("784D4E5D-64DC-4CB0-849D-196DB2EFEFCE", "Vioso Quad Buffer");

        public static readonly LicenseAttribute ViosoDome = new LicenseAttribute("715575FA-EC16-4C2D-B24E-323519C6FB3A", "Vioso Dome");

        public static readonly LicenseAttribute DomeMaster = new LicenseAttribute("0DCD1685-B315-40A2-BA10-FC337BD294AA", "Dome Master");

        public static readonly LicenseAttribute TopDownFull = new LicenseAttribute("D6E60BB4-8EBE-46CD-9762-2281CB61FC2A", "Top-Down Full Resolution");

        public static readonly LicenseAttribute TopDownHalf = new LicenseAttribute("D6E60BB4-8EBE-46CD-9762-2281CB61FC2B", "Top-Down Half Resolution");

        public static readonly LicenseAttribute DimencoSR = new LicenseAttribute("A733F049-CF4C-46F3-B817-F827AC746B86", "Dimenco SR");

        public static readonly LicenseAttribute ReflectZ = new LicenseAttribute("8745F6CA-5F3C-430A-8BA6-18372B0BC7FB", "ReflectZ");

        public static readonly LicenseAttribute USModelViewer = new LicenseAttribute("740F5A95-E31E-4919-8045-B4D92327A2BF", "Model Viewer");

        public static readonly LicenseAttribute CollaboBase = new LicenseAttribute("E66232E6-CEC5-814B-24FC-B483B6A4A393", "Collabo Base");

        /// <summary>
        /// Collabo5 and Collabo10 have distinct ids, so a license listing one does not match a
        /// check for the other or for CollaboBase.
        /// </summary>
        public static readonly LicenseAttribute Collabo5 = new LicenseAttribute("CE975EB6-6CC0-4DD2-B339-A8A038029B59", "Collabo (5 clients)");

        public static readonly LicenseAttribute Collabo10 = new LicenseAttribute("9F7F2B61-E426-467C-BE5B-1E1C526FA1AF", "Collabo (10 Clients)");
    }
}
