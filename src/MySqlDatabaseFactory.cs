using Barebones.MasterServer;

/// <summary>
/// Makes the master's MariaDB accessors; -msfDbConnectionString on the command line wins over connectionString
/// </summary>
public class MySqlDatabaseFactory : DatabaseAccessorFactory
{
    public string connectionString = "Server=127.0.0.1;Port=3306;Database=minigolf;User ID=minigolf;Password=minigolf";

    public override void CreateAccessors()
    {
        if (Msf.Args.IsProvided(Msf.Args.Names.DbConnectionString))
            connectionString = Msf.Args.DbConnectionString;

        var elo = new EloDbMySQL(connectionString);
        Msf.Server.DbAccessors.SetAccessor<IAccountsDatabase>(elo);
        Msf.Server.DbAccessors.SetAccessor(elo);
        Msf.Server.DbAccessors.SetAccessor<IFriendsDatabase>(new FriendsDbMySQL(connectionString));
    }
}
