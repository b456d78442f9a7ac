using UnityEngine;

public class DataExchange : MonoBehaviour {

}
/// <summary>
/// In here will always be error codes. These codes will be there to search for
/// 0 indicates that the error code contains online stuff
/// XXX Unkown issues
/// * Number, depends on type of error
/// 1 DB
/// 2 Parameter error
/// </summary>
public class ErrorCodes
{
    /// <summary>
    /// Every code starts with 0, marking an online error. The letter or letters give the area, and
    /// X means an uncaught case.
    /// </summary>
    public const string USERdbError = "0U1";
    public const string USERnickError = "0U2";
    public const string USERnotCatched = "0UX";

    public const string GLOBALdbError = "0G1";
    public const string GLOBALpicnotset = "0G2";
    public const string GLOBALnopicsdownload = "0G3";
    public const string GLOBALgetdberror = "0G5";
    public const string GLOBALgetnotdata = "0G6";
    public const string GLOBALgetnopicdata = "0G7";
    /// <summary>
    /// Codes must stay unique because they are searched for. 0G4 is listed out of order, and there
    /// is no 0G8.
    /// </summary>
    public const string GLOBALnopicsextract = "0G4";
    public const string COOPdbError = "0C1";
    public const string COOPnouid = "0C2";
    public const string COOPalreadyexist = "0C3";
    public const string COOPdelete = "0C4";
    public const string COOPpicnotsend = "0C5";
    public const string COOPuploaddefault = "0C6";
    public const string COOPfinish = "0C7";
    public const string COOPfinish2 = "0C8";
    public const string COOPinsertError = "0C9";
    public const string COOPnotCatched = "0CX";

    /// <summary>
    /// The two-letter area CG keeps these codes distinct from the C codes.
    /// </summary>
    public const string COOPGAMEdbError = "0CG1";
    public const string COOPGAMEempty = "0CG2";


    public const string JWTprec = "0J1";
    public const string JWTnick = "0J2";

    public const string REGISTERsecret = "0R1";
    public const string REGISTERprecon = "0R2";
    public const string REGISTERdbError = "0R3";

    public const string RELOGINsecret = "0L1";
    public const string RELOGINdberror = "0L2";
    public const string RELOGINdefault = "0L3";

    /// <summary>
    /// The letter S is used for this group, not F, so 0F codes are not part of this set.
    /// </summary>
    public const string FBauth1 = "0S1";
    public const string FBauth2 = "0S2";
    public const string FBdberror = "0S3";
    public const string FBdefault = "0SX";

    public const string PUSHdberror = "0P1";
}
