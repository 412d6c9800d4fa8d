/*
 * The table name prefix and the schema that every configuration of the module maps its tables to.
 * A null schema puts the tables in the connection's default schema.
 */
namespace Melteria.MiniEmr;

public static class MiniEmrDbProperties
{
    public static string DbTablePrefix { get; set; } = "MiniEmr";

    public static string? DbSchema { get; set; } = null;
}
