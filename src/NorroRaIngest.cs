namespace NorroRa
{
    /// <summary>
    /// An ingest option returned by the API.
    /// </summary>
    public class NorroRaIngest
    {
    }
}
