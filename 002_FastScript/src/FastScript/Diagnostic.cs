namespace FastScript
{
  /// <summary>Diagnostic.</summary>
  public class Diagnostic
  {
    /// <summary>Initializes a new instance of the <see cref="Diagnostic"/> class.</summary>
    /// <param name="languageProvider">Language provider (gives the message texts).</param>
    public Diagnostic(LanguageProviderBase languageProvider)
    {
      LanguageProvider = languageProvider;
      // Errors keeps this instance so it can fetch message texts through LanguageProvider each
      // time an error is added.
      Errors = new Errors(this);
    }

    /// <summary>Language provider.</summary>
    public LanguageProviderBase LanguageProvider { get; }

    /// <summary>Errors.</summary>
    public Errors Errors { get; }
  }
}
