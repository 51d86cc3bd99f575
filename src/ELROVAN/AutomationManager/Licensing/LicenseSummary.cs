/*
 * Holds the license state of one site and rebuilds it on demand. TryRefresh loads the site, its
 * licenses and the orchestration reporting flag through an IAutomationManagerLicenseProvider, then
 * derives counts and trial days. Only after every step succeeds does it copy status, days left,
 * evaluation flag, product mode and counts into the shared fields under _lock.
 * TryProcessCountResults picks the activated, not-activated, PoSh or timed-trial path and moves
 * the meterless Total into the Regular counter. The query members read that snapshot: count
 * lookups, sums over consumer elements, and boundary checks that compare an Exclusive_ suffix
 * ordinally.
 */
namespace ELROVAN.AutomationManager.Licensing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using ELROVAN.AutomationManager.Common;
    using ELROVAN.AutomationManager.DataAccess;
    using ELROVAN.AutomationManager.Enums;
    using ELROVAN.AutomationManager.Licensing.Consumers;
    using ELROVAN.AutomationManager.Licensing.Count;
    using GalvoMex;
    using GalvoMex.DataAccess;
    using ELROVAN.Licensing;
    using ELROVAN.Licensing.Consumers;
    using ELROVAN.Licensing.Helper;

    /// <summary>
    /// Contains information about the licenses for an AM site.
    /// </summary>
    public partial class LicenseSummary
    {
        /// <summary>
        /// Each getter takes this lock, and TryRefresh writes every snapshot field inside one lock
        /// block, so no getter runs while that block is part way through. C# locks are reentrant,
        /// so TryRefreshCounts can take it again from inside TryRefresh.
        /// </summary>
        private readonly object _lock = new object();
        private const int EVALUATION_PERIOD = 45; // Number of days for Evaluation mode
        public const string OEM_CRANBERRY_SMARTCLIENT_AGENT = "Cranberry Smart Client"; // This is the name in the licensing agent.

        /// <summary>
        /// Loaded once at construction and handed to BlackListWrapper at the start of every
        /// TryRefresh.
        /// </summary>
        private XmlDocument _embeddedBlacklist;

        #region Constructors
        static LicenseSummary()
        {
            // Runs once for the type, before any instance or static member is used.
            ELROVANDiagnostics.AddCategoryAssociation(typeof(LicenseSummary), "License");
        }
        /// <summary>
        /// Instantiates a new instance of the <see cref="LicenseSummary"/> class.
        /// </summary>
        public LicenseSummary()
            : this(new LicenseDataProvider())
        {
        }

        /// <summary>
        /// Initialize LicenseSummary
        /// </summary>
        /// <param name="licenseDataProvider"></param>
        internal LicenseSummary(IAutomationManagerLicenseProvider licenseDataProvider)
        {
            // The public constructor passes a new LicenseDataProvider here; other internal callers
            // can supply their own provider.
            Init(licenseDataProvider);
        }

        /// <summary>
        /// Initialize starting information.
        /// </summary>
        private void Init(IAutomationManagerLicenseProvider licenseDataProvider)
        {
            // Read from the assembly once here, so each refresh can reload it into
            // BlackListWrapper without reading it again.
            _embeddedBlacklist = AssemblyBlacklistLoader.Load();

            // Defaults describe a site in evaluation mode with nothing loaded: no site, an empty
            // license list, Unknown status, a 45-day period and IsEvaluation true. DaysLeft,
            // ProductMode and the MSP and reporting flags keep their default values until a
            // refresh.
            Site = null;
            Product = new AutomationManagerProduct();
            Licenses = new LicenseList<AutomationManagerLicense>();
            LicenseCounts = new AutomationManagerLicenseCountList(licenseDataProvider);
            LicenseStatus = LicenseStatusType.Unknown;
            EvaluationPeriod = EVALUATION_PERIOD;
            IsEvaluation = true;
            LicenseProvider = licenseDataProvider;
        }
        #endregion

        /// <summary>
        /// Set only by Init; every load, refresh and counter query in this class goes through it.
        /// </summary>
        private IAutomationManagerLicenseProvider LicenseProvider { get; set; }

        /// <summary>
        /// Gets the name of the site for which this instance contains license information.
        /// </summary>
        /// <value>
        /// The name of the site.
        /// </value>
        public string SiteName
        {
            get
            {
                // Site stays null until a TryRefresh finds a site, so callers get an empty name
                // rather than null.
                if (Site != null)
                {
                    return Site.SiteName;
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the <see cref="AutomationManagerProduct"/> for which this instance contains license information.
        /// </summary>
        /// <value>
        /// A <see cref="AutomationManagerProduct"/> for which this instance contains license information.
        /// </value>
        public AutomationManagerProduct Product { get; private set; }

        /// <summary>
        /// TryRefresh assigns this as soon as the provider finds a site, before licenses and counts
        /// are processed. If a later step fails, it can therefore hold the new site while the other
        /// properties keep their previous values.
        /// </summary>
        public ISite Site { get; private set; }

        /// <summary>
        /// Gets <see cref="LicenseList{T}"/> of availble <see cref="AutomationManagerLicense"/>s for which this instance 
        /// contains license information.
        /// </summary>
        /// <value>
        /// The <see cref="LicenseList{T}"/> of availble <see cref="AutomationManagerLicense"/>s for which this 
        /// instance contains license information.
        /// </value>
        public LicenseList<AutomationManagerLicense> Licenses
        {
            get
            {
                // Returns the same list instance across refreshes. TryRefresh clears and refills
                // it rather than replacing it, so a reference held by a caller shows the newest
                // licenses.
                lock (_lock)
                {
                    return _licenses;
                }
            }
            private set
            {
                _licenses = value;
            }
        }

        /// <summary>
        /// TryRefresh refills this list in place. RegularLicenseCount, OEMLicenseCount and the
        /// count queries index into it by the integer value of LicenseCountType.
        /// </summary>
        public AutomationManagerLicenseCountList LicenseCounts
        {
            get
            {
                lock (_lock)
                {
                    return _licenseCounts;
                }
            }
            private set
            {
                _licenseCounts = value;
            }
        }

        /// <summary>
        /// Unknown until a refresh succeeds. After that it holds the value chosen in
        /// TryProcessCountResults: OK, NFR, NotActivated, NotActivatedNFR or Evaluation.
        /// </summary>
        public LicenseStatusType LicenseStatus
        {
            get
            {
                lock (_lock)
                {
                    return _licenseStatus;
                }
            }
            private set
            {
                _licenseStatus = value;
            }
        }


        /// <summary>
        /// Fixed at EVALUATION_PERIOD by Init and used as the cap in TryGetTrialDaysLeft.
        /// </summary>
        public int EvaluationPeriod { get; private set; }

        /// <summary>
        /// -1 when activated or in PoSh mode. Otherwise it is the trial days left or the count
        /// result's days, as chosen in TryProcessCountResults.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                lock (_lock)
                {
                    return _daysLeft;
                }
            }
            private set
            {
                _daysLeft = value;
            }
        }

        public bool IsEvaluation
        {
            get
            {
                lock (_lock)
                {
                    return _isEvaluation;
                }
            }
            private set
            {
                _isEvaluation = value;
            }
        }

        /// <summary>
        /// Stays Undefined after a refresh unless the evaluation path selects PoSh. TryRefresh also
        /// copies it into ProductEdition.CurrentEdition.
        /// </summary>
        public ProductMode ProductMode
        {
            get
            {
                lock (_lock)
                {
                    return _productMode;
                }
            }
            private set
            {
                _productMode = value;
            }

        }

        /// <summary>
        /// TryRefresh fills this from the count result's use2014LicCountCalc flag, and
        /// IsConnectorLicensed treats a true value as licensing any connector. Unlike most snapshot
        /// properties, its setter is public.
        /// </summary>
        public bool IsMSP
        {
            get
            {
                lock (_lock)
                {
                    return _isMSP;
                }
            }
            set
            {
                _isMSP = value;
            }
        }

        /// <summary>
        /// The boundary checks below read this counter's Boundary.
        /// </summary>
        public AutomationManagerLicenseCount RegularLicenseCount
        {
            get
            {
                return LicenseCounts[(int)LicenseCountType.Regular];
            }
        }

        public AutomationManagerLicenseCount OEMLicenseCount
        {
            get
            {
                return LicenseCounts[(int)LicenseCountType.OEMCSC];
            }
        }

        /// <summary>
        /// TryRefresh fills this from the out value of Use2014LicCountCalc, which is true when any
        /// license is Full, MSPMonthlyFull or MSPAnnuallyFull.
        /// </summary>
        public bool IsAutomaticReportingAllowed
        {
            get
            {
                lock (_lock)
                {
                    return _isAutomaticReportingAllowed;
                }
            }
            set
            {
                _isAutomaticReportingAllowed = value;
            }
        }

        // Some private variables that made use to keep consitency.
        private LicenseList<AutomationManagerLicense> _licenses;
        private AutomationManagerLicenseCountList _licenseCounts;
        private LicenseStatusType _licenseStatus;
        int _daysLeft;
        bool _isEvaluation;
        ProductMode _productMode;
        bool _isMSP;
        bool _isAutomaticReportingAllowed;

        /// <summary>
        /// Runs the load steps in order, because each step needs data from the one before. It stops
        /// at the first failing Result and returns it. Status, counts and flags are replaced only
        /// when every step succeeds, so a failed refresh leaves them as they were.
        /// </summary>
        public virtual Result TryRefresh()
        {
            // Reloads the embedded blacklist on every refresh, before any license is read.
            BlackListWrapper.Load(_embeddedBlacklist);

            ISite site;
            Result result = LicenseProvider.TryLoadSite(Product, out site);
            // Requires HasRecordsAffected, not just success. If the provider finds no site, the
            // method returns that result and leaves every property unchanged.
            if (result.HasRecordsAffected)
            {
                Site = site;

                LicenseList<AutomationManagerLicense> licenses;
                result = LicenseProvider.TryLoadLicenses(Site, Product, out licenses);
                if (result)
                {
                    bool isAutomaticReportingAllowed;
                    // The reporting flag found here goes to ProcessLicenses. The one exposed by
                    // IsAutomaticReportingAllowed comes from Use2014LicCountCalc instead.
                    result = LicenseProvider.TryFindAttachedOrchestration(out isAutomaticReportingAllowed);
                    if (result)
                    {
                        bool use2014LicCountCalc;
                        // The return value tells ProcessLicenses whether the counter calculation
                        // is complete. The out value records whether any license is of a full
                        // type.
                        bool isCounterCalculationComplete = Use2014LicCountCalc(licenses, out use2014LicCountCalc);

                        LicenseCountResult licenseCountResult = ProcessLicenses(LicenseProvider, licenses, isCounterCalculationComplete, isAutomaticReportingAllowed);
                        ProductMode evalModeDBFlag;
                        // The Result of this call is not examined, so the refresh continues
                        // whatever it returns.
                        LicenseProvider.TryGetEvalModeDBFlag(out evalModeDBFlag);
                        int trialDaysLeft;
                        result = TryGetTrialDaysLeft(out trialDaysLeft);
                        if (result)
                        {
                            LicenseSummaryResult summaryResult;
                            result = TryProcessCountResults(LicenseProvider, licenseCountResult, trialDaysLeft, evalModeDBFlag, out summaryResult);
                            if (result)
                            {
                                // All snapshot fields are replaced inside one lock block, and
                                // Clear followed by AddRange keeps the existing list instances.
                                // TryRefreshCounts runs inside the same block and reenters _lock.
                                // If it fails, its failure becomes the method's result, but the
                                // new values are already stored.
                                lock (_lock)
                                {
                                    LicenseStatus = summaryResult.LicenseStatus;
                                    DaysLeft = summaryResult.DaysLeft;
                                    IsEvaluation = summaryResult.IsEvaluation;
                                    ProductMode = summaryResult.ProductMode;
                                    // IsMSP takes the count result's use2014LicCountCalc flag.
                                    // IsAutomaticReportingAllowed takes the local named
                                    // use2014LicCountCalc, which holds Use2014LicCountCalc's out
                                    // value about full license types.
                                    IsMSP = summaryResult.use2014LicCountCalc;
                                    IsAutomaticReportingAllowed = use2014LicCountCalc;
                                    Licenses.Clear();
                                    LicenseCounts.Clear();
                                    Licenses.AddRange(licenses);
                                    LicenseCounts.AddRange(summaryResult.Counts);
                                    result = TryRefreshCounts();
                                    // The edition is published after the counts are refreshed,
                                    // whether or not that refresh succeeded.
                                    ProductEdition.CurrentEdition = ProductMode;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when at least one non-MSP regular license exists and every license is
        /// OEMCSC, complimentary or non-MSP regular, or when every license is complimentary. For
        /// example, two regular plus one OEMCSC gives 3 == 3 and true. One regular plus one MSP
        /// regular counts only 1 of 2 and gives false. An empty or null list gives false. The out
        /// flag depends only on license type, not on these counts.
        /// </summary>
        private static bool Use2014LicCountCalc(LicenseList<AutomationManagerLicense> licenses, out bool isAutomaticReportingAllowed)
        {
            bool retVal = false;
            int lcPartCount = 0, complineratyCount = 0, regularPartCount = 0;

            //V1. Full license(es) are used only if they are not combination with any kind of eval(never mind OEM or anything).
            //V2. Note that OEM could be still enabled.
            //So, let's first count conditions mentioned up. If all lics are with condition met then Full counting should be enabled.
            isAutomaticReportingAllowed = false;
            if (licenses != null && licenses.Any() == true)
            {
                foreach (var lic in licenses)
                {
                    // Each license counts in at most one bucket, tested in this order. An MSP
                    // regular license falls in none, so it keeps the bucket sum below
                    // licenses.Count.
                    if (lic.Count is OEMCSCLicenseCount)
                    {
                        lcPartCount++;
                    }
                    else if (lic.Count is ComplimentaryLicenseCount)
                    {
                        complineratyCount++;
                    }
                    else if (lic.Count is RegularLicenseCount && lic.IsMSPLicense == false)
                    {
                        regularPartCount++;
                    }

                    var licType = lic.LicenseType;
                    if (licType == LicenseType.Full || licType == LicenseType.MSPMonthlyFull || licType == LicenseType.MSPAnnuallyFull)
                    {
                        //this enables automatic report send implicitly 
                        isAutomaticReportingAllowed = true;
                    }
                }
            }

            // The regularPartCount > 0 and complineratyCount > 0 tests come first, so
            // licenses.Count is read only when the list was non-empty.
            if (regularPartCount > 0 && lcPartCount + complineratyCount + regularPartCount == licenses.Count)
            { retVal = true; }
            else if (complineratyCount > 0 && complineratyCount == licenses.Count)
            { retVal = true; }

            return retVal;
        }

        /// <summary>
        /// Forces the refresh of license counts.
        /// </summary>
        public Result TryRefreshCounts()
        {
            // Asks the provider to refresh each counter in turn and stops at the first failure,
            // returning that Result; counters after it are not refreshed. With no counters it
            // returns OKResult.
            Result result = Result.OKResult;
            lock (_lock)
            {
                foreach (AutomationManagerLicenseCount count in LicenseCounts)
                {
                    result = LicenseProvider.TryRefreshCounter(count);
                    if (result == false)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns days in use into trial days left, kept between 0 and EvaluationPeriod. With 12.7
        /// days in use it returns 45 - 12.7 = 32.3, truncated to 32. 60 days is capped to 45 and
        /// gives 0, and a negative value is also set to 45 and gives 0. When the provider reports
        /// no records, the full 45 is returned with that result.
        /// </summary>
        private Result TryGetTrialDaysLeft(out int trailDaysLeft)
        {
            double d;
            Result result = LicenseProvider.TryGetDaysInUse(Site, out d);
            if (result.HasRecordsAffected)
            {
                if (d > EvaluationPeriod)
                {
                    d = EvaluationPeriod;
                }

                if (d < 0) // Somebody force-changed the system time, so d is negative
                {
                    d = EvaluationPeriod;
                }

                // After the clamps, d lies between 0 and EvaluationPeriod, so the Min and Max only
                // keep the cast inside int range. The cast truncates toward zero.
                trailDaysLeft = (int)Math.Max(Math.Min(EvaluationPeriod - d, Int32.MaxValue), Int32.MinValue);
                return result;
            }
            trailDaysLeft = EvaluationPeriod;
            return result;
        }

        /// <summary>
        /// In the non-evaluation path, an activated license gets OK or NFR with DaysLeft -1.
        /// Otherwise it gets NotActivated or NotActivatedNFR with the count result's days, and with
        /// use2014LicCountCalc the meterless Total is added to Regular. The evaluation path sets
        /// status Evaluation and then uses PoSh, timed-trial or expired-trial handling. Any
        /// exception becomes a FailedResult passed to ExceptionHandler, and summaryResult may be
        /// left partly built.
        /// </summary>
        private static Result TryProcessCountResults(IAutomationManagerLicenseProvider licenseProvider, LicenseCountResult countResult, int trialDaysLeft, ProductMode evalModeDBFlag, out LicenseSummaryResult summaryResult)
        {
            summaryResult = null;
            Result result = Result.OKResult;
            try
            {
                summaryResult = new LicenseSummaryResult(licenseProvider, countResult);

                AutomationManagerLicenseCount totalCount = summaryResult.Counts[(int)LicenseCountType.Total];
                // Total is read before any counter changes. This is the meterless amount that may
                // be added to Regular and is cleared from Total at the end.
                int meterlessLicensesCount = totalCount.Total;

                if (countResult.IsEvaluation == false)
                {
                    summaryResult.IsEvaluation = false;

                    if (countResult.IsActivated)
                    {
                        summaryResult.DaysLeft = -1;
                        // NFR status needs NFR licenses and no non-NFR ones; a mix is treated as
                        // an ordinary license.
                        if (countResult.IsNFR && countResult.IsNonNFR == false)
                        {
                            summaryResult.LicenseStatus = LicenseStatusType.NFR;
                        }
                        else
                        {
                            summaryResult.LicenseStatus = LicenseStatusType.OK;
                        }
                    }
                    else
                    {
                        summaryResult.DaysLeft = countResult.DaysLeft;
                        if (countResult.IsNFR && countResult.IsNonNFR == false)
                        {
                            summaryResult.LicenseStatus = LicenseStatusType.NotActivatedNFR;
                        }
                        else
                        {
                            summaryResult.LicenseStatus = LicenseStatusType.NotActivated;
                        }
                    }

                    // Let's count in the counter...
                    if (countResult.use2014LicCountCalc == true && meterlessLicensesCount > 0)
                    {
                        summaryResult.Counts[(int)LicenseCountType.Regular].Add(meterlessLicensesCount);
                    }
                }
                else
                {
                    // We are in an evaluation state
                    summaryResult.IsEvaluation = true;
                    summaryResult.LicenseStatus = LicenseStatusType.Evaluation;

                    // PoSh is chosen only when the DB flag says PoSh and no complimentary ROSS
                    // license is in the database. Otherwise ProductMode stays Undefined and the
                    // timed trial applies.
                    if (summaryResult.IsComplimentaryROSSInDB == false && evalModeDBFlag == ProductMode.PoSh)
                    {
                        summaryResult.ProductMode = ProductMode.PoSh;
                    }

                    if (summaryResult.ProductMode == ProductMode.PoSh)
                    {
                        summaryResult.DaysLeft = -1;  //means unlimited for PoSh  
                        AutomationManagerLicenseCount regularCount = summaryResult.Counts[(int)LicenseCountType.Regular];
                        regularCount.Reset();
                        // Regular is reset and then given the PoSh evaluation allowance, so none
                        // of the earlier license counts remain in it.
                        int total = regularCount.EvalModeLicenseCount_PoSh;
                        regularCount.Add(total);
                    }
                    else
                    {
                        summaryResult.DaysLeft = trialDaysLeft;

                        // While trial days remain, the free allowance is split between OEMCSC and
                        // Regular. Once the trial has run out, only the meterless Total, if any,
                        // goes into Regular.
                        if (trialDaysLeft > 0)
                        {
                            AutomationManagerLicenseCount evalCount = summaryResult.Counts[(int)LicenseCountType.OEMCSC];
                            float used;
                            // A failed read of the OEMCSC counter's usage returns at once, leaving
                            // summaryResult built but its counters unchanged.
                            result = licenseProvider.TryGetCounterUsedCount(evalCount, out used);
                            if (result == false)
                            { return result; }

                            // Convert.ToInt32 rounds to the nearest integer, with ties to even. So
                            // a used value of 0.5 gives 0 and counts as no OEMCSC use, while 0.6
                            // gives 1.
                            int evalLicenses = Convert.ToInt32(used);

                            // Both full allowances are read before the counters are reset below.
                            int full = evalCount.EvalModeLicenseCount_Full;

                            AutomationManagerLicenseCount regularCount = summaryResult.Counts[(int)LicenseCountType.Regular];
                            int fullRegular = regularCount.EvalModeLicenseCount_Full;
                            regularCount.Reset();

                            evalCount.Reset();

                            // When OEMCSC is in use, it gets its full allowance and Regular gets
                            // the rest. With a Regular allowance of 10 and an OEMCSC allowance of
                            // 3, OEMCSC gets 3 and Regular 7. Without OEMCSC use, Regular gets all
                            // 10 and OEMCSC stays reset.
                            if (evalLicenses > 0)
                            {
                                evalCount.Add(full);
                                regularCount.Add(fullRegular - full);
                            }
                            else
                            {
                                regularCount.Add(fullRegular);
                            }
                        }
                        else if (meterlessLicensesCount > 0)
                        {
                            summaryResult.Counts[(int)LicenseCountType.Regular].Add(meterlessLicensesCount);
                        }
                    }
                }

                // Clears Total whenever it held meterless licenses, after the paths above have had
                // their chance to add that amount to Regular.
                if (meterlessLicensesCount > 0)
                {
                    totalCount.Reset();
                }
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the Total of the counter for that type. If the lookup or read throws, the
        /// exception goes to ExceptionHandler and 0 is returned.
        /// </summary>
        public int LicenseCount(LicenseCountType licenseCountType)
        {
            int licenseCount = 0;
            try
            {
                licenseCount = LicenseCounts[(int)licenseCountType].Total;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return licenseCount;
        }

        /// <summary>
        /// Same lookup as LicenseCount but for the Available value, with 0 on failure. The trace
        /// labels every type other than Regular as OEM.
        /// </summary>
        public float LicenseAvailableCount(LicenseCountType licenseCountType)
        {
            var licenseCount = 0f;
            try
            {
                licenseCount = LicenseCounts[(int)licenseCountType].Available;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            ELROVANDiagnostics.TraceInfoWithCategory("License", String.Format("LicenseSummary.LicenseAvailableCount type:{0}, count: {1}",
                licenseCountType == LicenseCountType.Regular ? "Regular" : "OEM", licenseCount.ToString(CultureInfo.InvariantCulture)));

            return licenseCount;
        }

        /// <summary>
        /// An Unlimited Regular boundary answers true at once. Otherwise at least 0.5 available
        /// Regular licenses are needed, so 0.4 gives false and 0.5 gives true. The traces also call
        /// LicenseAvailableCount, so the Regular count is read twice.
        /// </summary>
        public bool PersonLicenseAvailable
        {
            get
            {
                if (RegularLicenseCount.Boundary.Equals("Unlimited") == true)
                {
                    ELROVANDiagnostics.TraceWithCategory("License", "LicenseSummary.HasPeopleLicenses");

                    // We have maximum number of personal licenses, so no farther checking is required.
                    return true;
                }
                ELROVANDiagnostics.TraceInfoWithCategory("License", "LicenseSummary (# of Personal Licenses) : {0}", LicenseAvailableCount(LicenseCountType.Regular).ToString(CultureInfo.InvariantCulture));

                ELROVANDiagnostics.TraceInfoWithCategory("License", "LicenseSummary (# of OEM Licenses) : {0}", LicenseAvailableCount(LicenseCountType.OEMCSC).ToString(CultureInfo.InvariantCulture));

                return LicenseAvailableCount(LicenseCountType.Regular) >= 0.5f;
            }
        }

        public string GetLicenseBoundary(LicenseCountType licenseType)
        {
            // Returns the raw Boundary string. The Is...Licensed methods compare it with
            // Unlimited, Unrestricted and the Exclusive_ form.
            return LicenseCounts[(int)licenseType].Boundary;
        }

        /// <summary>
        /// Get the number of agents held by the server
        /// </summary>
        /// <param name="systemType"></param>
        /// <returns>Number of agents.</returns>
        public int GetAgentCount(SystemType systemType)
        {
            // OEM Cranberry Smart Client agents are summed from the OEMCSC counter's OEMCSC
            // consumers. Every other system type is summed from the Regular counter's agent
            // consumers. In both cases only elements whose Type equals the system type's integer
            // value add their UsedCount, and a null counter gives 0.
            if (systemType.Equals(SystemType.OEMCranberrySmartClient))
            {
                var OEMLicense = OEMLicenseCount;

                if (OEMLicense != null)
                {
                    return OEMLicense.LicenseConsumers.OfType<OEMCSCLicenseConsumer>().Sum(lc => lc.ConsumerElementList.Where(e => e.Type.Equals((int)systemType)).Sum(element => element.UsedCount));
                }
                return 0;
            }

            var regularLicense = RegularLicenseCount;

            if (regularLicense != null)
            {
                return regularLicense.LicenseConsumers.OfType<AgentLicenseConsumer>().Sum(lc => lc.ConsumerElementList.Where(e => e.Type.Equals((int)systemType)).Sum(element => element.UsedCount));
            }
            return 0;
        }

        public int GetServicedPeopleCount()
        {
            // Unlike GetAgentCount, this sums every element of each service orchestration
            // consumer, whatever its Type.
            return RegularLicenseCount.LicenseConsumers.OfType<ServiceOrchestrationLicenseConsumer>().Sum(lc => lc.ConsumerElementList.Sum(element => element.UsedCount));
        }

        /// <summary>
        /// Determines whether the connector product boundary is licensed for the current <see cref="LicenseSummary"/>.
        /// </summary>
        /// <param name="connectorBoundary">The boundary of the connector agent for which to check.</param>
        /// <returns>True if the connector is licensed in the site</returns>
        public bool IsConnectorLicensed(String connectorBoundary)
        {
            // Rules are tried in order. An Unlimited or Unrestricted boundary, or MSP or
            // evaluation mode, licenses any connector, even one with an empty boundary. After
            // that, an empty connector boundary is unlicensed. An Exclusive_ boundary licenses a
            // connector whose boundary sorts ordinally before the text after the prefix: with
            // Exclusive_M, K is licensed but M and N are not. Any other form is unlicensed.
            bool isLicensed = false;
            var regularBoundary = RegularLicenseCount.Boundary;

            if (regularBoundary.Equals("Unlimited") == true)
            {
                isLicensed = true;
            }
            else if (regularBoundary.Equals("Unrestricted") == true)
            {
                isLicensed = true;
            }
            else if (IsMSP == true || IsEvaluation == true)
            {
                isLicensed = true;
            }
            else if (String.IsNullOrEmpty(connectorBoundary) == true)
            {
                isLicensed = false;
            }
            else if (regularBoundary.StartsWith("Exclusive_") == true)
            {
                // The prefix Exclusive_ is 10 characters long, so Substring(10) keeps only what
                // follows it.
                String licenseProductName = regularBoundary.Substring(10);
                if (string.CompareOrdinal(connectorBoundary, licenseProductName) < 0)
                {
                    isLicensed = true;
                }
                else
                {
                    isLicensed = false;
                }

            }
            else
            {
                isLicensed = false;
            }

            return isLicensed;
        }

        //Checks if the correspondent boundary is included in regular or OEM licenses
        public bool IsAgentLicensed(string agentBoundary, SystemType systemType)
        {
            bool isLicensed = false;

            string licenseBoundary;
            // OEM Cranberry Smart Client agents are checked against the OEMCSC boundary,
            // HyperDrive agents are always treated as Unlimited, and all others use the Regular
            // boundary. Unlike IsConnectorLicensed, there is no MSP or evaluation exemption.
            if (systemType == SystemType.OEMCranberrySmartClient)
            {
                //Check against the OEM counter for OEM Licenses
                licenseBoundary = GetLicenseBoundary(LicenseCountType.OEMCSC);
            }
            else if (systemType == SystemType.HyperDrive)
            {
                licenseBoundary = "Unlimited";
            }
            else
            {
                licenseBoundary = GetLicenseBoundary(LicenseCountType.Regular);
            }

            //License.Unlimited - No boundries to check
            if ((licenseBoundary == "Unlimited") || (licenseBoundary == "Unrestricted"))
            {
                return true;
            }

            if (String.IsNullOrEmpty(agentBoundary) == true)
            {
                ELROVANDiagnostics.TraceError("LicenseSummary.IsAgentLicensed() - agentBoundary is empty");
                return isLicensed;
            }

            // A boundary that is neither unrestricted nor in the Exclusive_ form is rejected and
            // traced as out of range.
            if (licenseBoundary.StartsWith("Exclusive_") == false)
            {
                ELROVANDiagnostics.TraceError(String.Format("LicenseSummary.IsAgentLicensed() - Exception=ArgumentOutOfRangeException - licenseBoundary={0}", licenseBoundary));
                return isLicensed;
            }

            licenseBoundary = licenseBoundary.Substring(10);
            // The test is ordinal and strictly less than, so an agent boundary equal to the
            // license boundary is not licensed.
            if (string.CompareOrdinal(agentBoundary, licenseBoundary) < 0)
            {
                isLicensed = true;
            }
            else
            {
                ELROVANDiagnostics.Trace(String.Format("LicenseSummary.IsAgentLicensed() - agentBoundary={0} is outside licenseBoundary={1}", agentBoundary, licenseBoundary), new object[] { });
            }

            return isLicensed;
        }

        /// <summary>
        /// Determines whether the person boundary is licensed for the current <see cref="LicenseSummary"/>.
        /// </summary>
        /// <param name="personBoundary">The <see cref="AutomationManagerLicense"/> for which to check.</param>
        public bool IsPersonLicensed(String personBoundary)
        {
            // Applies the same rules as the Regular path of IsAgentLicensed, without tracing.
            // Unlimited or Unrestricted licenses every person. An empty person boundary or a
            // non-Exclusive_ boundary is unlicensed. An Exclusive_ boundary licenses persons that
            // sort ordinally before its suffix.
            bool isLicensed = false;

            var regularBoundary = GetLicenseBoundary(LicenseCountType.Regular);

            if (regularBoundary != "Unlimited" && regularBoundary != "Unrestricted")
            {
                if (String.IsNullOrEmpty(personBoundary) == false)
                {
                    if (regularBoundary.StartsWith("Exclusive_") == true)
                    {
                        String licenseBoundary = regularBoundary.Substring(10);
                        if (string.CompareOrdinal(personBoundary, licenseBoundary) < 0)
                        {
                            isLicensed = true;
                        }
                        else
                        {
                            isLicensed = false;
                        }
                    }
                    else
                    {
                        isLicensed = false;
                    }
                }
                else
                {
                    isLicensed = false;
                }
            }
            else
            {
                isLicensed = true;
            }
            return isLicensed;
        }

        public Result GetLicenseKeys(out List<Guid> licenseKeys)
        {
            // Collects each license's LicenseId in list order, keeping duplicates, and reports how
            // many through DataOKResult. On an exception the result is a FailedResult, and
            // licenseKeys holds whatever was added before it.
            licenseKeys = null;

            Result result;
            try
            {
                licenseKeys = new List<Guid>();
                foreach (AutomationManagerLicense license in Licenses)
                {
                    licenseKeys.Add(license.LicenseId);
                }

                result = new DataOKResult(licenseKeys.Count);
            }
            catch (Exception ex)
            {
                result = new FailedResult(ex);
            }
            return result;
        }

        /// <summary>
        /// Carries the counts and flags derived from the loaded licenses into
        /// TryProcessCountResults. Its defaults assume evaluation mode, not activated, no NFR,
        /// DaysLeft -1 and use2014LicCountCalc true until they are set otherwise.
        /// </summary>
        private class LicenseCountResult
        {
            public AutomationManagerLicenseCountList Counts { get; private set; }

            public bool use2014LicCountCalc { get; set; }
            public bool IsNFR { get; set; }
            public bool IsEvaluation { get; set; }
            public bool IsActivated { get; set; }
            public bool IsNonNFR { get; set; }
            public int DaysLeft { get; set; }
            public bool IsComplimentaryROSSInDB { get; set; }

            public LicenseCountResult(IAutomationManagerLicenseProvider licenseProvider)
            {
                Counts = new AutomationManagerLicenseCountList(licenseProvider);
                IsNFR = false;
                IsNonNFR = false;
                IsEvaluation = true;
                IsActivated = false;
                IsComplimentaryROSSInDB = false;
                DaysLeft = -1;
                use2014LicCountCalc = true;
            }
        };

        /// <summary>
        /// Working result of TryProcessCountResults, which TryRefresh copies into the summary. It
        /// starts with the count result's counts, complimentary ROSS flag and use2014LicCountCalc.
        /// IsEvaluation is false, ProductMode Undefined, status Unknown and DaysLeft -1 until
        /// TryProcessCountResults overwrites them.
        /// </summary>
        private class LicenseSummaryResult
        {
            public AutomationManagerLicenseCountList Counts { get; private set; }

            public bool IsEvaluation { get; set; }
            public ProductMode ProductMode { get; set; }
            public bool IsComplimentaryROSSInDB { get; set; }

            public LicenseStatusType LicenseStatus { get; set; }
            public int DaysLeft { get; set; }
            public bool use2014LicCountCalc { get; set; }

            public LicenseSummaryResult(IAutomationManagerLicenseProvider licenseProvider, LicenseCountResult countResult)
            {
                Counts = new AutomationManagerLicenseCountList(licenseProvider);
                Counts.AddRange(countResult.Counts);
                IsEvaluation = false;
                ProductMode = ProductMode.Undefined;
                IsComplimentaryROSSInDB = countResult.IsComplimentaryROSSInDB;

                LicenseStatus = LicenseStatusType.Unknown;
                DaysLeft = -1;
                use2014LicCountCalc = countResult.use2014LicCountCalc;
            }
        }
    }
}
