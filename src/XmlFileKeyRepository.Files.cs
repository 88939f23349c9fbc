internal partial class XmlFileKeyRepository
{
    // each data-protection key is kept in its own file, encrypted by XmlCipher
    private const string ResourceFileSufix = ".key";

    private const string ResourceFilePattern = "*" + ResourceFileSufix;
}
