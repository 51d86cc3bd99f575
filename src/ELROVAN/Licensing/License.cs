/*
 * Builds a license from an XML document and tracks its expiry and activation state. The
 * constructor first sets every property to an empty default. It then reads the company blocks from
 * the root and, if a license node is present, parses the key, edition, type, issue date, capacity,
 * assurance and term, and decides whether the license is invalid. Subclasses supply the accepted
 * editions and read their own nodes through ReadSpecific. After a successful Activate call, the
 * expiry date, expiry text, expired flag and days left come from the activation instead of the
 * document.
 */
namespace ELROVAN.Licensing
{
  using ELROVAN.Licensing.Count;
  using ELROVAN.Licensing.Documents;
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using GalvoMex;
  using Helper;
  using Properties;

  /// <summary>
  /// Rappresents a license
  /// </summary>
  public abstract class License
  {
    /// <summary>
    /// Data di scadenza del solo licenza, quando non è attivata
    /// </summary>
    private DateTime _expirationDate;

    /// <summary>
    /// Testo di scadenza del solo licenza, quando non è attivata
    /// </summary>
    private string _expirationText;

    /// <summary>
    /// Elenco delle edizioni valide per la tipologia di licenza
    /// </summary>
    protected abstract List<string> ValidEditions { get; }

    public Guid RowId { get; private set; }

    public Guid LicenseId { get; private set; }

    public string LicenseKey { get; private set; }

    /// <summary>
    /// Informazioni relative all'attivazione
    /// </summary>
    protected Activation Activation { get; set; }

    /// <summary>
    /// Tipologia di licenza
    /// </summary>
    public LicenseType LicenseType { get; private set; }

    public string LicenseTypeText { get; private set; }

    /// <summary>
    /// Nome del prodotto
    /// </summary>
    public string ProductName { get; private set; }

    /// <summary>
    /// Testo dell'edizione
    /// </summary>
    public string EditionText { get; private set; }

    public string History { get; private set; }

    /// <summary>
    /// Data di emissione licenza
    /// </summary>
    public DateTime IssueDate { get; private set; }

    public string CLPContract { get; private set; }

    public string AssuranceText { get; private set; }

    public int AssuranceValue { get; private set; }

    /// <summary>
    /// Indecata se la licenza è stata attivata
    /// </summary>
    public bool Activated
    {
      get
      {
        // An Activation whose license key is empty counts as not activated, so the values read
        // from the document stay in use.
        return this.Activation != null && !String.IsNullOrEmpty(this.Activation.LicenseKey);
      }
    }

    public bool UseMaxCapacityDefault { get; private set; }

    /// <summary>
    /// Massima Capienza
    /// </summary>
    public int MaxCapacity { get; private set; }

    /// <summary>
    /// Giorni mancanti alla scadenza della licenza
    /// </summary>
    public Int32? DaysLeft
    {
      get
      {
        // Null is returned in two cases: an activated license with 100 or more days left, and a
        // license that is expired, not activated and invalid.
        Int32? daysLeft = null;

        if (this.Activated)
        {
          DateTime EndDate = this.Activation.ExpirationDate.Date;
          DateTime StartDate = DateTime.Now.Date;
          TimeSpan ts = EndDate.Subtract(StartDate);

          double differenceInDays = ts.TotalDays;

          // Only counts below 100 are reported, so an activation expiring in 30 days gives 30 and
          // one expiring in 150 days gives null. An activation already past its date gives a
          // negative count.
          if (differenceInDays < 100)
            daysLeft = Convert.ToInt32(differenceInDays);
        }
        else if (Expired)
        {
          // An expired, non-activated license reports 0 days, unless it is also invalid, in which
          // case it stays null.
          if (!Invalid)
            daysLeft = 0;
        }
        else
        {
          // This branch is reached only when the license is neither activated nor expired, so the
          // count is zero or positive and has no upper cap.
          DateTime EndDate = this.ExpirationDate.Date;
          DateTime StartDate = DateTime.Now.Date;
          TimeSpan ts = EndDate.Subtract(StartDate);

          daysLeft = Convert.ToInt32(ts.TotalDays);
        }

        return daysLeft;
      }
    }

    /// <summary>
    /// Stato del prodotto
    /// </summary>
    public string StatusText
    {
      get
      {
        // Invalid is checked first, so an invalid license that has also expired shows Invalid
        // rather than Expired.
        if (Invalid)
          return Resources.Invalid;

        if (Expired)
          return Resources.Expired;

        if (Activated)
          return Resources.Activated;

        return Resources.NotActivated;
      }
    }

    /// <summary>
    /// Indica di la licenza è scaduta
    /// </summary>
    public bool Expired
    {
      get
      {
        // se la licenza non è attivata
        if (!Activated)
        {
          // Only whole dates are compared, so a license whose expiry is today is not expired until
          // the next day.
          DateTime licenseExpirationDate = this.ExpirationDate;

          return (licenseExpirationDate.Date < DateTime.Now.Date);
        }

        // se la licenza è attivata, è scaduta se la parte attivazione dice che è scaduta
        else
          return this.Activation.Expired;
      }
    }
    /// <summary>
    /// Indica se la licenza è invalida
    /// </summary>
    public bool Invalid { get; private set; }
    /// <summary>
    /// Data di scadenza della licenza
    /// </summary>
    public DateTime ExpirationDate
    {
      get
      {
        // Once activated, the activation's date replaces the one computed from issue date plus
        // term. The backing field keeps the document value.
        return (this.Activated ? this.Activation.ExpirationDate : _expirationDate);
      }
      private set
      {
        _expirationDate = value;
      }
    }

    /// <summary>
    /// Testo indicante la scadenza della licenza
    /// </summary>
    public string ExpirationText
    {
      get
      {
        return (this.Activated ? this.Activation.ExpirationText : _expirationText);
      }
      private set
      {
        _expirationText = value;
      }
    }

    public LicenseCount Count { get; protected set; }
    public string CountText { get; protected set; }


    public string LicensedBy { get; private set; }
    public string LicensedTo { get; private set; }
    public string Distributor { get; private set; }
    /// <summary>
    /// Purchase Order
    /// </summary>
    public string PurchaseOrder { get; private set; }

    public string Reseller { get; private set; }

    #region COSTRUTTORI
    /// <summary>
    /// All properties get known defaults first, so any node missing from the document leaves an
    /// empty string, Guid.Empty, DateTime.MinValue or 0. ReadLicense calls ValidEditions,
    /// DetermineLicenseType and ReadSpecific from here, so those overrides run before the derived
    /// constructor body and must not rely on state that body sets.
    /// </summary>
    protected License(Guid rowId, XmlDocument licenseDocument)
    {
      RowId = rowId;

      LicenseId = Guid.Empty;
      LicenseKey = string.Empty;
      LicenseType = LicenseType.Unknown;
      LicenseTypeText = string.Empty;
      ProductName = string.Empty;
      EditionText = string.Empty;
      History = string.Empty;
      IssueDate = DateTime.MinValue;
      ExpirationDate = DateTime.MinValue;
      ExpirationText = string.Empty;
      CLPContract = string.Empty;
      AssuranceText = string.Empty;
      AssuranceValue = 0;
      LicensedTo = string.Empty;
      LicensedBy = string.Empty;
      Distributor = string.Empty;
      PurchaseOrder = string.Empty;
      Reseller = string.Empty;
      Invalid = false;
      Activation = null;
      Count = null;
      CountText = string.Empty;
      UseMaxCapacityDefault = true;
      MaxCapacity = 0;

      // A document with no root element leaves every property at its default, and the license
      // stays valid with type Unknown.
      if (licenseDocument.DocumentElement != null)
      {
        LicensedTo = ReadCompanyInfo(licenseDocument.DocumentElement, Tag.Licensing.LicensedTo);
        LicensedBy = ReadCompanyInfo(licenseDocument.DocumentElement, Tag.Licensing.LicensedBy);
        Reseller = ReadCompanyInfo(licenseDocument.DocumentElement, Tag.Licensing.Reseller);
        Distributor = ReadCompanyInfo(licenseDocument.DocumentElement, Tag.Licensing.Distributor);
        PurchaseOrder = XmlOperations.GetNodeValue(licenseDocument.DocumentElement, Tag.Licensing.PurchaseOrder);

        XmlNode licenseNode = licenseDocument.DocumentElement.SelectSingleNode(Tag.Licensing.NodeLicense);
        if (licenseNode != null)
          ReadLicense(licenseNode);
      }
    }
    #endregion

    #region METODI STATICI
    /// <summary>
    /// Returns "Address, Phone" read from the named child of the root, or an empty string when the
    /// root or the child is missing.
    /// </summary>
    private static string ReadCompanyInfo(XmlNode rootNode, string nodeName)
    {
      string companyInfo = string.Empty;

      if (rootNode == null)
        return companyInfo;

      // leggo indirizzo e riferimento telefonico
      XmlNode companyNode = rootNode.SelectSingleNode(nodeName);
      if (companyNode != null)
      {
        companyInfo = String.Format("{0}, {1}",
          XmlOperations.GetNodeValue(companyNode, Tag.Licensing.Address),  
          XmlOperations.GetNodeValue(companyNode, Tag.Licensing.Phone));    
        
        // in casi particolari ho messo il tag phone a null, la regola per eliminare la virgola estranea, ecc..
        if (companyInfo.Equals(", "))
          companyInfo = String.Empty;
      }

      return companyInfo;
    }
    #endregion

    #region METODI VIRTUALI
    /// <summary>
    /// The "n. 0x" prefix is removed and the rest is matched exactly and case-sensitively. A "Not
    /// For Resale" license with an Internal node becomes OEM. Any other text gives Unknown, which
    /// ReadLicense later treats as invalid.
    /// </summary>
    protected virtual LicenseType DetermineLicenseType(XmlNode licenseNode)
    {
      LicenseType licenseType;

      // licenza n. 0xYYYYYYYY
      var licenseTypeText = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.Type).Replace("n. 0x", string.Empty);

      switch (licenseTypeText)
      {
        case "Not For Resale":
          licenseType = LicenseType.NotForResale;
          if (XmlOperations.NodeExist(licenseNode, Tag.Licensing.Internal))
            licenseType = LicenseType.OEM;
          break;
        case "MSP":
          licenseType = LicenseType.MSP;
          break;
        case "Production":
          licenseType = LicenseType.Production;
          break;
        case "Pilot":
          licenseType = LicenseType.Pilot;
          break;
        case "Evaluation":
          licenseType = LicenseType.Evaluation;
          break;
        case "Corporate":
          licenseType = LicenseType.Corporate;
          break;
        default:
          licenseType = LicenseType.Unknown;
          break;
      }

      return licenseType;
    }
    #endregion

    #region METODI DI ISTANZA
    private void ReadLicense(XmlNode licenseNode)
    {
      // The key is trimmed before it is converted into LicenseId, so surrounding whitespace does
      // not change the id.
      LicenseKey = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.Code).Trim();

      // Id univoco della licenza
      LicenseId = LicenseKey.ELROVANLicenseCodeToGuid();

      EditionText = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.Edition);

      // il tipo di licenza
      LicenseTypeText = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.Type);
      LicenseType = DetermineLicenseType(licenseNode);

      ProductName = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.Product);
      CLPContract = XmlOperations.GetNodeValue(licenseNode, Tag.Licensing.CLPContract);

      // informazioni relative alla data di rilascio della licenza
      XmlNode startDateNode = licenseNode.SelectSingleNode(Tag.Licensing.StartDate);

      if (startDateNode != null)
      {
        int year = XmlOperations.GetIntNodeValue(startDateNode, Tag.Licensing.Year);
        int month = XmlOperations.GetIntNodeValue(startDateNode, Tag.Licensing.Month);
        int day = XmlOperations.GetIntNodeValue(startDateNode, Tag.Licensing.Day);

        // The DateTime constructor throws ArgumentOutOfRangeException for an impossible
        // combination, such as month 0, so a malformed start date stops construction.
        IssueDate = new DateTime(year, month, day);
      }
      else
      {
        IssueDate = DateTime.MinValue;
      }

      // A Users node turns off the default-capacity flag and sets an explicit capacity. Without
      // it, capacity is 0 and the default flag stays true.
      if (XmlOperations.NodeExist(licenseNode, Tag.Licensing.Users))
      {
        this.UseMaxCapacityDefault = false;
        this.MaxCapacity = XmlOperations.GetIntNodeValue(licenseNode, Tag.Licensing.Users);
      }
      else
      {
        this.UseMaxCapacityDefault = true;
        this.MaxCapacity = 0;
      }

      XmlNode assuranceNode = licenseNode.SelectSingleNode(Tag.Licensing.NodeAssurance);
      if (assuranceNode != null)
      {
        AssuranceText = assuranceNode.InnerText;
        // Assurance fields keep their defaults, empty text and 0, when the node is absent.
        AssuranceValue = XmlOperations.GetIntAttributeValue(assuranceNode, Tag.Licensing.Value);
      }

      XmlNode countNode = licenseNode.SelectSingleNode(Tag.Licensing.NodeCount);
      
      string note = string.Empty;
      int term = 0;

      if (countNode != null)
      {
        note = countNode.InnerText;
        // The count node's text becomes the expiry text, and its value attribute is the term in
        // days.
        term = XmlOperations.GetIntAttributeValue(countNode, Tag.Licensing.Value);
      }

      // Expiry is the issue date plus the term. A term of 30 gives an expiry 30 days after issue,
      // and no count node gives a term of 0, so expiry equals the issue date. With no start date
      // this is DateTime.MinValue, so a non-activated license reads as expired.
      ExpirationDate = IssueDate.AddDays(term);
      ExpirationText = note;

      // Checks run in order: edition, then type, then the blacklist. A blank key skips the
      // blacklist lookup and leaves the license valid.
      if (!IsValidEdition(EditionText))
      {
        Invalid = true;
      }
      else if (this.LicenseType == LicenseType.Unknown)
      {
        Invalid = true;
      }
      else
      {
        Invalid = String.IsNullOrWhiteSpace(LicenseKey) ? false : BlackListWrapper.IsLicenseInvalid(LicenseKey);
      }

      // Called last so the subclass sees every common field already filled in, including Invalid.
      ReadSpecific(licenseNode);
    }

    protected abstract void ReadSpecific(XmlNode node);

    /// <summary>
    /// Comparison trims and lowercases both sides, so " Pro " matches "pro". An empty ValidEditions
    /// list always gives false.
    /// </summary>
    public bool IsValidEdition(string edition)
    {
      foreach (string validEdition in ValidEditions)
        if (edition.Trim().ToLowerInvariant().Equals(validEdition.Trim().ToLowerInvariant()))
          return true;

      return false;
    }
    #endregion

    #region METODI PUBBLICI ATTIVAZIONE
    public bool Activate(ActivationDocument activationDocument)
    {
      // The activation document decides which activation belongs to this license. A null result
      // keeps any earlier Activation unchanged and returns false. A non-null result replaces it
      // and switches the expiry values to the activation's.
      Activation activation = activationDocument.GetActivation(this);

      if (activation != null)
        this.Activation = activation;

      return activation != null;
    }
    #endregion
  }
}
