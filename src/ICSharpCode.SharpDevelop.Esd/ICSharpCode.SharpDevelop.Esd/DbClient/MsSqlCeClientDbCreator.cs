namespace ELROVAN.DataAccess.DbClient
{
    using GalvoMex;

    /// <summary>
    /// This class is a specialized implementation of DB Creator for MS SQL Ce Database
    /// </summary>
    class MsSqlCeClientDbCreator : DbCreator
    {
    }
}
