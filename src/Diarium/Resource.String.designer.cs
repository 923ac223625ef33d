namespace Diarium {
    /// <summary>
    ///  Auto-generated class that holds application resources.
    /// </summary>
    public partial class Resource {
        public partial class String {
            
            public const int Android_BackgroundTaskDetectionHeader = 2131886096;
            
            public const int Android_BackgroundTaskDetectionPrompt = 2131886097;
            
            public const int Android_BackgroundTaskDetectionUnblock = 2131886098;
            
            public const int Android_DoNothing = 2131886099;
            
            public const int Android_FlashbackWidget = 2131886100;
            
            public const int Android_Loading = 2131886101;
            
            public const int Android_NoEntry = 2131886102;
            
            public const int Android_ReminderNotifications = 2131886103;
            
            public const int Android_Temperature_Unit = 2131886104;
            
            public const int AreYouSure = 2131886105;
            
            public const int AttachmentCompression = 2131886107;
            
            public const int Attachments = 2131886108;
            
            public const int AttachToEntry = 2131886106;
            
            public const int Attention = 2131886109;
            
            public const int Audio = 2131886110;
            
            public const int AudioEncodeError = 2131886111;
            
            public const int AutoCloudSync = 2131886112;
            
            public const int BackupDiary = 2131886113;
            
            public const int BackupPromptMessage = 2131886114;
            
            public const int BackupSuccess = 2131886115;
            
            public const int BeatsPerMinuteAbbreviation = 2131886116;
            
            public const int Biometrics = 2131886117;
            
            public const int Buy = 2131886118;
            
            public const int Calendar = 2131886119;
            
            public const int CameraRoll = 2131886120;
            
            public const int Cancel = 2131886121;
            
            public const int ChangeDateTime = 2131886122;
            
            public const int CheckForUpdates = 2131886123;
            
            public const int Close = 2131886124;
            
            public const int CloudSync = 2131886125;
            
            public const int Color = 2131886126;
            
            public const int CommunityForum = 2131886127;
            
            public const int CompressionLevel_Low = 2131886128;
            
            public const int CompressionLevel_Standard = 2131886129;
            
            public const int ConfirmPassword = 2131886131;
            
            public const int ConfirmPIN = 2131886130;
            
            public const int Continue = 2131886132;
            
            public const int Dark = 2131886133;
            
            public const int Data = 2131886134;
            
            public const int DatabaseSize = 2131886135;
            
            public const int Default = 2131886136;
            
            public const int DefaultEntryHeading = 2131886137;
            
            public const int DefaultEntryTags = 2131886138;
            
            public const int DefaultEntryText = 2131886139;
            
            public const int DefaultTemplate = 2131886140;
            
            public const int Delete = 2131886141;
            
            public const int DeleteAttachmentConfirmation = 2131886142;
            
            public const int DeleteDiaryConfirmation = 2131886143;
            
            public const int DeleteEntryConfirmation = 2131886144;
            
            public const int DeleteTagConfirmation = 2131886145;
            
            public const int DeleteTemplateConfirmation = 2131886146;
            
            public const int DeletingEntry = 2131886147;
            
            public const int DeletingRemoteMedia = 2131886148;
            
            public const int Design = 2131886149;
            
            public const int DesktopApp = 2131886150;
            
            public const int DesktopPromptBody = 2131886151;
            
            public const int DesktopPromptHeader = 2131886152;
            
            public const int DiariumSync = 2131886153;
            
            public const int Diary = 2131886154;
            
            public const int Dictate = 2131886155;
            
            public const int DictateInfo = 2131886156;
            
            public const int Disabled = 2131886157;
            
            public const int Done = 2131886158;
            
            public const int DontSave = 2131886159;
            
            public const int DontShowAgain = 2131886160;
            
            public const int Download = 2131886161;
            
            public const int DownloadingDatabase = 2131886164;
            
            public const int DownloadingFileInfo = 2131886165;
            
            public const int DownloadingMedia = 2131886166;
            
            public const int DownloadingMediaInfo = 2131886167;
            
            public const int DownloadWarning = 2131886162;
            
            public const int DownloadWarning2 = 2131886163;
            
            public const int Edit = 2131886168;
            
            public const int EditMode = 2131886169;
            
            public const int Emojis = 2131886170;
            
            public const int Enable = 2131886171;
            
            public const int Enabled = 2131886172;
            
            public const int EncodingAudio = 2131886173;
            
            public const int EncodingVideo = 2131886174;
            
            public const int EnterInApp = 2131886175;
            
            public const int EnterLicenseKey = 2131886176;
            
            public const int EnterPeople = 2131886177;
            
            public const int EnterTags = 2131886178;
            
            public const int EntriesMigratedProgress = 2131886179;
            
            public const int EntryHeading0 = 2131886180;
            
            public const int EntryHeading1 = 2131886181;
            
            public const int Error = 2131886182;
            
            public const int Export = 2131886183;
            
            public const int ExportBySelectedTags = 2131886184;
            
            public const int ExportEndDate = 2131886185;
            
            public const int ExportEntries = 2131886186;
            
            public const int ExportPictureSize = 2131886187;
            
            public const int ExportSeparateFiles = 2131886188;
            
            public const int ExportSeparateMediaFiles = 2131886189;
            
            public const int ExportStartDate = 2131886190;
            
            public const int FeatureLocked = 2131886191;
            
            public const int Feeds = 2131886192;
            
            public const int File = 2131886193;
            
            public const int FileFormat = 2131886194;
            
            public const int FileFormats_Docx = 2131886195;
            
            public const int FileFormats_Html = 2131886196;
            
            public const int FileFormats_Pdf = 2131886197;
            
            public const int FileFormats_Rtf = 2131886198;
            
            public const int FileFormats_Txt = 2131886199;
            
            public const int FileTooLarge = 2131886200;
            
            public const int Filter = 2131886201;
            
            public const int Filter_NoRating = 2131886202;
            
            public const int Filter_WithLocation = 2131886203;
            
            public const int Filter_WithoutLocation = 2131886204;
            
            public const int FindMe = 2131886205;
            
            public const int FirstDayOfWeek = 2131886206;
            
            public const int FirstQuarter = 2131886207;
            
            public const int FollowOnTwitter = 2131886208;
            
            public const int FontFamily = 2131886209;
            
            public const int FontSize = 2131886210;
            
            public const int ForgotPassword = 2131886211;
            
            public const int ForgotPasswordDescription = 2131886212;
            
            public const int FrequentlyAskedQuestions = 2131886213;
            
            public const int FullMoon = 2131886214;
            
            public const int General = 2131886215;
            
            public const int GetLicenseKey = 2131886216;
            
            public const int GumroadPurchaseHint = 2131886217;
            
            public const int Handwrite = 2131886218;
            
            public const int Help = 2131886219;
            
            public const int HelpTranslating = 2131886220;
            
            public const int HoursAbbreviation = 2131886221;
            
            public const int IapLoadingFail = 2131886222;
            
            public const int ImSorry = 2131886223;
            
            public const int Image = 2131886224;
            
            public const int ImportDiary = 2131886225;
            
            public const int ImportError = 2131886226;
            
            public const int ImportSuccess = 2131886227;
            
            public const int Info = 2131886228;
            
            public const int InsertTimestamp = 2131886229;
            
            public const int InternetRequired = 2131886230;
            
            public const int Layers = 2131886231;
            
            public const int LetMeSee = 2131886232;
            
            public const int LicenseHint = 2131886233;
            
            public const int Light = 2131886234;
            
            public const int LinkText = 2131886235;
            
            public const int Listening = 2131886237;
            
            public const int ListenMusic = 2131886236;
            
            public const int Location = 2131886238;
            
            public const int LoggedInAs = 2131886239;
            
            public const int LoggingIntoCloudService = 2131886240;
            
            public const int Lunarphase = 2131886241;
            
            public const int Mac_MenuItem_Help = 2131886242;
            
            public const int Mac_Menu_About = 2131886243;
            
            public const int Mac_Menu_Bold = 2131886244;
            
            public const int Mac_Menu_BringAllToFront = 2131886245;
            
            public const int Mac_Menu_Copy = 2131886246;
            
            public const int Mac_Menu_Cut = 2131886247;
            
            public const int Mac_Menu_Delete = 2131886248;
            
            public const int Mac_Menu_Edit = 2131886249;
            
            public const int Mac_Menu_Format = 2131886250;
            
            public const int Mac_Menu_Help = 2131886251;
            
            public const int Mac_Menu_Hide = 2131886252;
            
            public const int Mac_Menu_Hide_Others = 2131886253;
            
            public const int Mac_Menu_Italic = 2131886254;
            
            public const int Mac_Menu_Minimize = 2131886255;
            
            public const int Mac_Menu_Paste = 2131886256;
            
            public const int Mac_Menu_Paste_and_Match_Style = 2131886257;
            
            public const int Mac_Menu_Preferences = 2131886258;
            
            public const int Mac_Menu_Quit = 2131886259;
            
            public const int Mac_Menu_SelectAll = 2131886260;
            
            public const int Mac_Menu_Services = 2131886261;
            
            public const int Mac_Menu_Show = 2131886262;
            
            public const int Mac_Menu_Show_All = 2131886263;
            
            public const int Mac_Menu_Speech = 2131886264;
            
            public const int Mac_Menu_SpeechStart = 2131886265;
            
            public const int Mac_Menu_SpeechStop = 2131886266;
            
            public const int Mac_Menu_SpellingAndGrammar = 2131886267;
            
            public const int Mac_Menu_SpellingAndGrammarCheckDocument = 2131886268;
            
            public const int Mac_Menu_SpellingAndGrammarCheckGrammarWithSpelling = 2131886269;
            
            public const int Mac_Menu_SpellingAndGrammarCorrectSpelling = 2131886270;
            
            public const int Mac_Menu_Substitutions = 2131886271;
            
            public const int Mac_Menu_SubstitutionsShow = 2131886272;
            
            public const int Mac_Menu_Substitutions_DataDetectors = 2131886273;
            
            public const int Mac_Menu_Substitutions_SmartCopyPaste = 2131886274;
            
            public const int Mac_Menu_Substitutions_SmartDashes = 2131886275;
            
            public const int Mac_Menu_Substitutions_SmartLinks = 2131886276;
            
            public const int Mac_Menu_Substitutions_SmartQuotes = 2131886277;
            
            public const int Mac_Menu_Substitutions_TextReplacement = 2131886278;
            
            public const int Mac_Menu_Transformations = 2131886279;
            
            public const int Mac_Menu_TransformationsCapitalize = 2131886280;
            
            public const int Mac_Menu_TransformationsLower = 2131886281;
            
            public const int Mac_Menu_TransformationsUpper = 2131886282;
            
            public const int Mac_Menu_Underline = 2131886283;
            
            public const int Mac_Menu_View = 2131886284;
            
            public const int Mac_Menu_Window = 2131886285;
            
            public const int Mac_Menu_Zoom = 2131886286;
            
            public const int MailDeveloper = 2131886287;
            
            public const int MailDeveloperConfirmationBody = 2131886288;
            
            public const int MailDeveloperText = 2131886289;
            
            public const int Map = 2131886290;
            
            public const int MaxAttachmentsLimitPrompt = 2131886291;
            
            public const int MigrateFromOtherApp = 2131886292;
            
            public const int MigrateFromOtherAppBody = 2131886293;
            
            public const int MigrateSuccess = 2131886294;
            
            public const int MinutesAbbreviation = 2131886295;
            
            public const int MobilePromptBody = 2131886296;
            
            public const int MobilePromptHeader = 2131886297;
            
            public const int More = 2131886298;
            
            public const int MoreApps = 2131886299;
            
            public const int MoreAppsBody = 2131886300;
            
            public const int MoreAppsHeader = 2131886301;
            
            public const int MoreColors = 2131886302;
            
            public const int MoreInfo = 2131886303;
            
            public const int Never = 2131886314;
            
            public const int NewEntry = 2131886315;
            
            public const int NewMoon = 2131886316;
            
            public const int NewName = 2131886317;
            
            public const int NewTemplate = 2131886318;
            
            public const int NewTracker = 2131886319;
            
            public const int Next = 2131886320;
            
            public const int No = 2131886321;
            
            public const int NoAttachments = 2131886322;
            
            public const int NoAudioCaptureDevicePresent = 2131886323;
            
            public const int NoEntries = 2131886324;
            
            public const int NoPeople = 2131886325;
            
            public const int NoResults = 2131886326;
            
            public const int NoTags = 2131886327;
            
            public const int NoThanks = 2131886328;
            
            public const int NoTracker = 2131886329;
            
            public const int Notifications = 2131886331;
            
            public const int NotNow = 2131886330;
            
            public const int NSAppleMusicUsageDescription = 2131886304;
            
            public const int NSCalendarsUsageDescription = 2131886305;
            
            public const int NSCameraUsageDescription = 2131886306;
            
            public const int NSContactsUsageDescription = 2131886307;
            
            public const int NSFaceIDUsageDescription = 2131886308;
            
            public const int NSLocationUsageDescription = 2131886309;
            
            public const int NSLocationWhenInUseUsageDescription = 2131886310;
            
            public const int NSMicrophoneUsageDescription = 2131886311;
            
            public const int NSPhotoLibraryUsageDescription = 2131886312;
            
            public const int NSSpeechRecognitionUsageDescription = 2131886313;
            
            public const int Ok = 2131886332;
            
            public const int OnceADate = 2131886334;
            
            public const int OnlyInNonMeteredConnection = 2131886335;
            
            public const int OnThisDay = 2131886333;
            
            public const int Open = 2131886336;
            
            public const int OpenInCalendar = 2131886337;
            
            public const int OpenInPhotosApp = 2131886338;
            
            public const int OpenSourceLicenses = 2131886339;
            
            public const int OtherDate = 2131886340;
            
            public const int PIN = 2131886341;
            
            public const int Password = 2131886342;
            
            public const int PasswordProtection = 2131886343;
            
            public const int PasswordsDontMatch = 2131886345;
            
            public const int PasswordWarning = 2131886344;
            
            public const int Paused = 2131886346;
            
            public const int People = 2131886347;
            
            public const int Personalization = 2131886348;
            
            public const int PickDate = 2131886349;
            
            public const int PitchBlackBackground = 2131886350;
            
            public const int Placeholder0 = 2131886351;
            
            public const int Placeholder1 = 2131886352;
            
            public const int Print = 2131886353;
            
            public const int PrivacyPolicy = 2131886354;
            
            public const int ProVersion = 2131886355;
            
            public const int ProVersion_CloudSync = 2131886356;
            
            public const int ProVersion_Export = 2131886357;
            
            public const int ProVersion_Feeds = 2131886358;
            
            public const int ProVersion_Fonts = 2131886359;
            
            public const int ProVersion_OneTimePurchase = 2131886360;
            
            public const int ProVersion_UnlimitedAttachments = 2131886361;
            
            public const int ProVersion_Weather = 2131886362;
            
            public const int Purchase_ThankYou = 2131886363;
            
            public const int RateApp = 2131886364;
            
            public const int RatePromptBody = 2131886365;
            
            public const int RatePromptConfirm = 2131886366;
            
            public const int RatePromptHeader = 2131886367;
            
            public const int Rating = 2131886368;
            
            public const int RecordAudio = 2131886369;
            
            public const int Recording = 2131886370;
            
            public const int RemindingTime = 2131886371;
            
            public const int Remove = 2131886372;
            
            public const int Rename = 2131886373;
            
            public const int RenameAttachment = 2131886374;
            
            public const int ReplaceDiaryConfirmation = 2131886375;
            
            public const int ReportABug = 2131886376;
            
            public const int RequestAFeature = 2131886377;
            
            public const int Reset = 2131886378;
            
            public const int ResetCredentialsSuccess = 2131886379;
            
            public const int ResetDiary = 2131886380;
            
            public const int ResetLogin = 2131886381;
            
            public const int ResetPasswordDiary = 2131886382;
            
            public const int ResetSuccess = 2131886383;
            
            public const int ResetToDefault = 2131886384;
            
            public const int RestorePurchases = 2131886385;
            
            public const int Save = 2131886386;
            
            public const int SaveOnDevice = 2131886387;
            
            public const int SaveToLocalStorage = 2131886388;
            
            public const int SavingEntry = 2131886389;
            
            public const int SearchEntry = 2131886390;
            
            public const int SearchLocation = 2131886391;
            
            public const int SelectAudio = 2131886392;
            
            public const int SelectCalendars = 2131886393;
            
            public const int SelectTemplate = 2131886394;
            
            public const int SetAsCoverPhoto = 2131886395;
            
            public const int SetLocationBody = 2131886396;
            
            public const int SetLocationHeader = 2131886397;
            
            public const int Settings = 2131886398;
            
            public const int Share = 2131886399;
            
            public const int ShareApp = 2131886400;
            
            public const int ShareDaySelection = 2131886401;
            
            public const int ShareSuccessful = 2131886402;
            
            public const int ShareToOtherApp = 2131886403;
            
            public const int ShowDaysWithoutEntries = 2131886404;
            
            public const int ShowEntryHeader = 2131886405;
            
            public const int ShowEntryTime = 2131886406;
            
            public const int ShowPicturePreview = 2131886407;
            
            public const int ShowPreview = 2131886408;
            
            public const int ShowSyncNotification = 2131886409;
            
            public const int Sleep = 2131886410;
            
            public const int Sort = 2131886411;
            
            public const int Sort_Alphabetically = 2131886412;
            
            public const int Sort_Usage = 2131886413;
            
            public const int SpeechRecognitionDisabled = 2131886414;
            
            public const int SpeechRecognitionDisabledHeader = 2131886415;
            
            public const int Statistics = 2131886416;
            
            public const int StatisticsAmountEntries = 2131886417;
            
            public const int StatisticsAmountMediaAudio = 2131886418;
            
            public const int StatisticsAmountMediaImage = 2131886419;
            
            public const int StatisticsAmountMediaTotal = 2131886420;
            
            public const int StatisticsAmountMediaVideo = 2131886421;
            
            public const int StatisticsAverageRating = 2131886422;
            
            public const int StatisticsAverageWordsPerEntry = 2131886423;
            
            public const int StatisticsMaxWordsPerEntry = 2131886424;
            
            public const int StatisticsMinWordsPerEntry = 2131886425;
            
            public const int StatisticsMostTaggedPerson = 2131886426;
            
            public const int StatisticsMostUsedTag = 2131886427;
            
            public const int StatisticsWordsTotal = 2131886428;
            
            public const int Steps = 2131886429;
            
            public const int StopDictate = 2131886430;
            
            public const int Stopped = 2131886431;
            
            public const int SuccessfulExport = 2131886432;
            
            public const int Sunrise = 2131886433;
            
            public const int SunriseSunset = 2131886434;
            
            public const int Sunset = 2131886435;
            
            public const int SupportDeveloper = 2131886436;
            
            public const int Sync = 2131886437;
            
            public const int SyncDownload = 2131886438;
            
            public const int SyncDownloadPending = 2131886439;
            
            public const int SyncFailedBody = 2131886440;
            
            public const int SyncFailedHeader = 2131886441;
            
            public const int SyncFailedInsufficientSpace = 2131886442;
            
            public const int SyncFailedInternetConnection = 2131886443;
            
            public const int SyncFailedTimeout = 2131886444;
            
            public const int SyncInfo = 2131886445;
            
            public const int Syncing = 2131886449;
            
            public const int SyncNoAction = 2131886446;
            
            public const int SyncUpload = 2131886447;
            
            public const int SyncUploadPending = 2131886448;
            
            public const int SystemCalendar = 2131886450;
            
            public const int SystemColor = 2131886451;
            
            public const int SystemTheme = 2131886452;
            
            public const int TagFilterAndOperator = 2131886453;
            
            public const int TaggedEntries = 2131886454;
            
            public const int Tags = 2131886455;
            
            public const int TagsInTimeline = 2131886456;
            
            public const int TemplateHeading = 2131886457;
            
            public const int TemplateName = 2131886458;
            
            public const int Templates = 2131886469;
            
            public const int TemplateText = 2131886459;
            
            public const int Template_DaySummary_Heading = 2131886460;
            
            public const int Template_DaySummary_Name = 2131886461;
            
            public const int Template_DaySummary_Text = 2131886462;
            
            public const int Template_Meals_Heading = 2131886463;
            
            public const int Template_Meals_Name = 2131886464;
            
            public const int Template_Meals_Text = 2131886465;
            
            public const int Template_Thoughts_Heading = 2131886466;
            
            public const int Template_Thoughts_Name = 2131886467;
            
            public const int Template_Thoughts_Text = 2131886468;
            
            public const int TermsOfUse = 2131886470;
            
            public const int Theme = 2131886471;
            
            public const int ThirdQuarter = 2131886472;
            
            public const int Timeline = 2131886473;
            
            public const int TimelineShowFullContent = 2131886474;
            
            public const int ToastFrequency = 2131886475;
            
            public const int Today = 2131886476;
            
            public const int TodayPrompt0 = 2131886477;
            
            public const int TodayPrompt1 = 2131886478;
            
            public const int TodayPrompt2 = 2131886479;
            
            public const int TodayPrompt3 = 2131886480;
            
            public const int TodayPrompt4 = 2131886481;
            
            public const int TodayPrompt5 = 2131886482;
            
            public const int TodayPrompt6 = 2131886483;
            
            public const int Tracker = 2131886484;
            
            public const int Tracker_NumericalValue = 2131886485;
            
            public const int Tracker_TextualValue = 2131886486;
            
            public const int Tracker_WhatToTrack = 2131886487;
            
            public const int Tracker_WhatToTrack_Placeholder = 2131886488;
            
            public const int TrialVersion = 2131886489;
            
            public const int TrialVersionExpiredBody = 2131886490;
            
            public const int TrialVersionExpiredHeader = 2131886491;
            
            public const int UnlockDiary = 2131886492;
            
            public const int UnsavedChangesBody = 2131886493;
            
            public const int UnsavedChangesHeading = 2131886494;
            
            public const int UntilEntered = 2131886495;
            
            public const int Upload = 2131886496;
            
            public const int UploadingDatabase = 2131886498;
            
            public const int UploadingMedia = 2131886499;
            
            public const int UploadWarning = 2131886497;
            
            public const int Username = 2131886500;
            
            public const int ValidatingDatabase = 2131886501;
            
            public const int Version = 2131886502;
            
            public const int Video = 2131886503;
            
            public const int VideoEncodeError = 2131886504;
            
            public const int ViewMode = 2131886505;
            
            public const int VisitMyWebsite = 2131886506;
            
            public const int WaningCrescent = 2131886507;
            
            public const int WaningGibbous = 2131886508;
            
            public const int WaxingCrescent = 2131886509;
            
            public const int WaxingGibbous = 2131886510;
            
            public const int Weather = 2131886511;
            
            public const int WelcomeToDiarium = 2131886512;
            
            public const int WelcomeToDiarium_Integrations = 2131886513;
            
            public const int WelcomeToDiarium_Message = 2131886514;
            
            public const int WidgetUnavailable = 2131886515;
            
            public const int WorkingHours = 2131886516;
            
            public const int WorkingHoursNotInstalledBody = 2131886517;
            
            public const int WorkingHoursNotInstalledHeader = 2131886518;
            
            public const int WriteMail = 2131886519;
            
            public const int WriteMailPrompt = 2131886520;
            
            public const int WrongPassword = 2131886521;
            
            public const int XEntries = 2131886522;
            
            public const int Yes = 2131886523;
            
            public const int YesPlease = 2131886524;
            
            public const int abc_action_bar_home_description = 2131886525;
            
            public const int abc_action_bar_up_description = 2131886526;
            
            public const int abc_action_menu_overflow_description = 2131886527;
            
            public const int abc_action_mode_done = 2131886528;
            
            public const int abc_activitychooserview_choose_application = 2131886530;
            
            public const int abc_activity_chooser_view_see_all = 2131886529;
            
            public const int abc_capital_off = 2131886531;
            
            public const int abc_capital_on = 2131886532;
            
            public const int abc_menu_alt_shortcut_label = 2131886533;
            
            public const int abc_menu_ctrl_shortcut_label = 2131886534;
            
            public const int abc_menu_delete_shortcut_label = 2131886535;
            
            public const int abc_menu_enter_shortcut_label = 2131886536;
            
            public const int abc_menu_function_shortcut_label = 2131886537;
            
            public const int abc_menu_meta_shortcut_label = 2131886538;
            
            public const int abc_menu_shift_shortcut_label = 2131886539;
            
            public const int abc_menu_space_shortcut_label = 2131886540;
            
            public const int abc_menu_sym_shortcut_label = 2131886541;
            
            public const int abc_prepend_shortcut_label = 2131886542;
            
            public const int abc_search_hint = 2131886543;
            
            public const int abc_searchview_description_clear = 2131886544;
            
            public const int abc_searchview_description_query = 2131886545;
            
            public const int abc_searchview_description_search = 2131886546;
            
            public const int abc_searchview_description_submit = 2131886547;
            
            public const int abc_searchview_description_voice = 2131886548;
            
            public const int abc_shareactionprovider_share_with = 2131886549;
            
            public const int abc_shareactionprovider_share_with_application = 2131886550;
            
            public const int abc_toolbar_collapse_description = 2131886551;
            
            public const int androidx_startup = 2131886552;
            
            public const int appbar_scrolling_view_behavior = 2131886553;
            
            public const int bottom_sheet_behavior = 2131886554;
            
            public const int bottomsheet_action_expand_halfway = 2131886555;
            
            public const int character_counter_content_description = 2131886556;
            
            public const int character_counter_overflowed_content_description = 2131886557;
            
            public const int character_counter_pattern = 2131886558;
            
            public const int chip_text = 2131886559;
            
            public const int clear_text_end_icon_content_description = 2131886560;
            
            public const int common_google_play_services_enable_button = 2131886561;
            
            public const int common_google_play_services_enable_text = 2131886562;
            
            public const int common_google_play_services_enable_title = 2131886563;
            
            public const int common_google_play_services_install_button = 2131886564;
            
            public const int common_google_play_services_install_text = 2131886565;
            
            public const int common_google_play_services_install_title = 2131886566;
            
            public const int common_google_play_services_notification_channel_name = 2131886567;
            
            public const int common_google_play_services_notification_ticker = 2131886568;
            
            public const int common_google_play_services_unknown_issue = 2131886569;
            
            public const int common_google_play_services_unsupported_text = 2131886570;
            
            public const int common_google_play_services_update_button = 2131886571;
            
            public const int common_google_play_services_update_text = 2131886572;
            
            public const int common_google_play_services_update_title = 2131886573;
            
            public const int common_google_play_services_updating_text = 2131886574;
            
            public const int common_google_play_services_wear_update_text = 2131886575;
            
            public const int common_open_on_phone = 2131886576;
            
            public const int common_signin_button_text = 2131886577;
            
            public const int common_signin_button_text_long = 2131886578;
            
            public const int confirm_device_credential_password = 2131886579;
            
            public const int copy = 2131886580;
            
            public const int default_error_msg = 2131886581;
            
            public const int error_icon_content_description = 2131886582;
            
            public const int expand_button_title = 2131886583;
            
            public const int exposed_dropdown_menu_content_description = 2131886584;
            
            public const int fab_transformation_scrim_behavior = 2131886585;
            
            public const int fab_transformation_sheet_behavior = 2131886586;
            
            public const int fingerprint_dialog_touch_sensor = 2131886587;
            
            public const int fingerprint_error_hw_not_available = 2131886588;
            
            public const int fingerprint_error_hw_not_present = 2131886589;
            
            public const int fingerprint_error_lockout = 2131886590;
            
            public const int fingerprint_error_no_fingerprints = 2131886591;
            
            public const int fingerprint_error_user_canceled = 2131886592;
            
            public const int fingerprint_not_recognized = 2131886593;
            
            public const int generic_error_no_device_credential = 2131886594;
            
            public const int generic_error_no_keyguard = 2131886595;
            
            public const int generic_error_user_canceled = 2131886596;
            
            public const int hide_bottom_view_on_scroll_behavior = 2131886597;
            
            public const int iOS_ExportAllData = 2131886598;
            
            public const int iOS_ExportSomeData = 2131886599;
            
            public const int iOS_RecordingContinue = 2131886600;
            
            public const int iOS_RecordingDelete = 2131886601;
            
            public const int iOS_RecordingPause = 2131886602;
            
            public const int iOS_RecordingPlay = 2131886603;
            
            public const int iOS_RecordingRecord = 2131886604;
            
            public const int iOS_RecordingStop = 2131886605;
            
            public const int iOS_ToastFrequency = 2131886606;
            
            public const int icon_content_description = 2131886607;
            
            public const int item_format_list_ordered = 2131886608;
            
            public const int item_format_list_unordered = 2131886609;
            
            public const int item_view_role_description = 2131886610;
            
            public const int label = 2131886611;
            
            public const int link_dialog_button_remove_link = 2131886612;
            
            public const int link_dialog_title = 2131886613;
            
            public const int m3_ref_typeface_brand_medium = 2131886614;
            
            public const int m3_ref_typeface_brand_regular = 2131886615;
            
            public const int m3_ref_typeface_plain_medium = 2131886616;
            
            public const int m3_ref_typeface_plain_regular = 2131886617;
            
            public const int m3_sys_motion_easing_emphasized = 2131886618;
            
            public const int m3_sys_motion_easing_emphasized_accelerate = 2131886619;
            
            public const int m3_sys_motion_easing_emphasized_decelerate = 2131886620;
            
            public const int m3_sys_motion_easing_emphasized_path_data = 2131886621;
            
            public const int m3_sys_motion_easing_legacy = 2131886622;
            
            public const int m3_sys_motion_easing_legacy_accelerate = 2131886623;
            
            public const int m3_sys_motion_easing_legacy_decelerate = 2131886624;
            
            public const int m3_sys_motion_easing_linear = 2131886625;
            
            public const int m3_sys_motion_easing_standard = 2131886626;
            
            public const int m3_sys_motion_easing_standard_accelerate = 2131886627;
            
            public const int m3_sys_motion_easing_standard_decelerate = 2131886628;
            
            public const int material_clock_display_divider = 2131886629;
            
            public const int material_clock_toggle_content_description = 2131886630;
            
            public const int material_hour_selection = 2131886631;
            
            public const int material_hour_suffix = 2131886632;
            
            public const int material_minute_selection = 2131886633;
            
            public const int material_minute_suffix = 2131886634;
            
            public const int material_motion_easing_accelerated = 2131886635;
            
            public const int material_motion_easing_decelerated = 2131886636;
            
            public const int material_motion_easing_emphasized = 2131886637;
            
            public const int material_motion_easing_linear = 2131886638;
            
            public const int material_motion_easing_standard = 2131886639;
            
            public const int material_slider_range_end = 2131886640;
            
            public const int material_slider_range_start = 2131886641;
            
            public const int material_timepicker_am = 2131886642;
            
            public const int material_timepicker_clock_mode_description = 2131886643;
            
            public const int material_timepicker_hour = 2131886644;
            
            public const int material_timepicker_minute = 2131886645;
            
            public const int material_timepicker_pm = 2131886646;
            
            public const int material_timepicker_select_time = 2131886647;
            
            public const int material_timepicker_text_input_mode_description = 2131886648;
            
            public const int mtrl_badge_numberless_content_description = 2131886649;
            
            public const int mtrl_chip_close_icon_content_description = 2131886650;
            
            public const int mtrl_exceed_max_badge_number_content_description = 2131886651;
            
            public const int mtrl_exceed_max_badge_number_suffix = 2131886652;
            
            public const int mtrl_picker_a11y_next_month = 2131886653;
            
            public const int mtrl_picker_a11y_prev_month = 2131886654;
            
            public const int mtrl_picker_announce_current_selection = 2131886655;
            
            public const int mtrl_picker_cancel = 2131886656;
            
            public const int mtrl_picker_confirm = 2131886657;
            
            public const int mtrl_picker_date_header_selected = 2131886658;
            
            public const int mtrl_picker_date_header_title = 2131886659;
            
            public const int mtrl_picker_date_header_unselected = 2131886660;
            
            public const int mtrl_picker_day_of_week_column_header = 2131886661;
            
            public const int mtrl_picker_invalid_format = 2131886662;
            
            public const int mtrl_picker_invalid_format_example = 2131886663;
            
            public const int mtrl_picker_invalid_format_use = 2131886664;
            
            public const int mtrl_picker_invalid_range = 2131886665;
            
            public const int mtrl_picker_navigate_to_year_description = 2131886666;
            
            public const int mtrl_picker_out_of_range = 2131886667;
            
            public const int mtrl_picker_range_header_only_end_selected = 2131886668;
            
            public const int mtrl_picker_range_header_only_start_selected = 2131886669;
            
            public const int mtrl_picker_range_header_selected = 2131886670;
            
            public const int mtrl_picker_range_header_title = 2131886671;
            
            public const int mtrl_picker_range_header_unselected = 2131886672;
            
            public const int mtrl_picker_save = 2131886673;
            
            public const int mtrl_picker_text_input_date_hint = 2131886674;
            
            public const int mtrl_picker_text_input_date_range_end_hint = 2131886675;
            
            public const int mtrl_picker_text_input_date_range_start_hint = 2131886676;
            
            public const int mtrl_picker_text_input_day_abbr = 2131886677;
            
            public const int mtrl_picker_text_input_month_abbr = 2131886678;
            
            public const int mtrl_picker_text_input_year_abbr = 2131886679;
            
            public const int mtrl_picker_toggle_to_calendar_input_mode = 2131886680;
            
            public const int mtrl_picker_toggle_to_day_selection = 2131886681;
            
            public const int mtrl_picker_toggle_to_text_input_mode = 2131886682;
            
            public const int mtrl_picker_toggle_to_year_selection = 2131886683;
            
            public const int mtrl_timepicker_confirm = 2131886684;
            
            public const int not_set = 2131886685;
            
            public const int password_toggle_content_description = 2131886686;
            
            public const int path_password_eye = 2131886687;
            
            public const int path_password_eye_mask_strike_through = 2131886688;
            
            public const int path_password_eye_mask_visible = 2131886689;
            
            public const int path_password_strike_through = 2131886690;
            
            public const int preference_copied = 2131886691;
            
            public const int search_menu_title = 2131886692;
            
            public const int status_bar_notification_info_overflow = 2131886693;
            
            public const int summary_collapsed_preference_list = 2131886694;
            
            public const int v7_preference_off = 2131886695;
            
            public const int v7_preference_on = 2131886696;
            
            public const int About = 2131886080;
            
            public const int AccentColor = 2131886081;
            
            public const int Add = 2131886082;
            
            public const int AddAudio = 2131886083;
            
            public const int AddCapture = 2131886084;
            
            public const int AddFile = 2131886085;
            
            public const int AddImage = 2131886086;
            
            public const int AddImageCapture = 2131886087;
            
            public const int AddLocation = 2131886088;
            
            public const int AddPeople = 2131886089;
            
            public const int AddRating = 2131886090;
            
            public const int AddTags = 2131886091;
            
            public const int AddTracker = 2131886092;
            
            public const int AddVideo = 2131886093;
            
            public const int AddVideoCapture = 2131886094;
            
            public const int AndroidApp = 2131886095;
            
            public const int accent = 2131886697;
            
            public const int action_close = 2131886698;
            
            public const int action_share = 2131886699;
            
            public const int activate = 2131886700;
            
            public const int add = 2131886701;
            
            public const int add_geotag = 2131886702;
            
            public const int AllowBackgroundTasksBody = 2131886703;
            
            public const int AllowBackgroundTasksTitle = 2131886704;
            
            public const int AttachmentSkippedFileSize = 2131886705;
            
            public const int AudioTranscodingError = 2131886706;
            
            public const int backup_diary = 2131886707;
            
            public const int bNo = 2131886708;
            
            public const int buy_for = 2131886709;
            
            public const int calendar_add_entry = 2131886710;
            
            public const int cancel = 2131886711;
            
            public const int changed_location_unsaved = 2131886712;
            
            public const int changepassword = 2131886713;
            
            public const int choose_cloud_title = 2131886714;
            
            public const int choose_color = 2131886715;
            
            public const int choose_data = 2131886716;
            
            public const int chooseTime = 2131886717;
            
            public const int clear = 2131886718;
            
            public const int color_picker_accent = 2131886719;
            
            public const int color_wheel = 2131886720;
            
            public const int dailyReminding = 2131886721;
            
            public const int date = 2131886722;
            
            public const int delete_template_question = 2131886723;
            
            public const int deleteEntryQuestion = 2131886724;
            
            public const int deleteTag = 2131886725;
            
            public const int dialog_edit_tag_title = 2131886726;
            
            public const int dialogTitlePerson = 2131886727;
            
            public const int dialogTitleTag = 2131886728;
            
            public const int dictationDialogText = 2131886729;
            
            public const int dictationTooltip = 2131886730;
            
            public const int discard = 2131886731;
            
            public const int done = 2131886732;
            
            public const int DoNotRemindAgain = 2131886733;
            
            public const int enter_number = 2131886734;
            
            public const int enter_words = 2131886735;
            
            public const int entry_change_date_time = 2131886736;
            
            public const int entry_modified_date = 2131886737;
            
            public const int error = 2131886738;
            
            public const int ErrorHappened = 2131886739;
            
            public const int ErrorSend = 2131886740;
            
            public const int example_date = 2131886741;
            
            public const int export_success = 2131886742;
            
            public const int exporting = 2131886743;
            
            public const int external_app_dialog_cancel_button_text = 2131886744;
            
            public const int f2accept = 2131886745;
            
            public const int f2deny = 2131886746;
            
            public const int featurelocked = 2131886747;
            
            public const int featurelocked_maxattachments = 2131886748;
            
            public const int featurelockedmessage = 2131886749;
            
            public const int file_saved_success = 2131886750;
            
            public const int filter_dialog_title = 2131886751;
            
            public const int gallery_no_items = 2131886752;
            
            public const int hd = 2131886753;
            
            public const int iap_full_3 = 2131886754;
            
            public const int importDiaryMessage = 2131886755;
            
            public const int importDiaryTitle = 2131886756;
            
            public const int importing = 2131886757;
            
            public const int linkDialogTitle = 2131886758;
            
            public const int Loading = 2131886759;
            
            public const int location = 2131886760;
            
            public const int lunarphase = 2131886761;
            
            public const int manageAccountSummary = 2131886762;
            
            public const int media_rename = 2131886763;
            
            public const int mediafiles = 2131886764;
            
            public const int migration = 2131886765;
            
            public const int migrationEntriesMigrated = 2131886766;
            
            public const int migrationFinished = 2131886767;
            
            public const int mood = 2131886768;
            
            public const int NoDiaryEntriesFound = 2131886769;
            
            public const int noEntriesFound = 2131886770;
            
            public const int noPersonsInfo = 2131886771;
            
            public const int noTagsInfo = 2131886772;
            
            public const int notification_title_on_this_day_header = 2131886773;
            
            public const int notification_title_sync = 2131886774;
            
            public const int NotificationChannelSync = 2131886775;
            
            public const int noTrackerInfo = 2131886776;
            
            public const int OK = 2131886777;
            
            public const int ok = 2131886778;
            
            public const int on_this_day = 2131886779;
            
            public const int on_this_day_title = 2131886780;
            
            public const int password = 2131886781;
            
            public const int password_cannot_tell = 2131886782;
            
            public const int password_wrong = 2131886783;
            
            public const int passwords_differ = 2131886784;
            
            public const int people = 2131886785;
            
            public const int persons = 2131886786;
            
            public const int pick_date = 2131886787;
            
            public const int pickFile = 2131886788;
            
            public const int pin = 2131886789;
            
            public const int pleaseWait = 2131886790;
            
            public const int plugin_needed = 2131886791;
            
            public const int plugin_not_installed = 2131886792;
            
            public const int proversion = 2131886793;
            
            public const int rating = 2131886794;
            
            public const int really_delete_media = 2131886795;
            
            public const int record_audio_paused = 2131886796;
            
            public const int record_audio_ready = 2131886797;
            
            public const int record_audio_recording = 2131886798;
            
            public const int record_audio_save = 2131886799;
            
            public const int record_audio_title = 2131886800;
            
            public const int reminder_download_message = 2131886801;
            
            public const int reminder_upload_message = 2131886802;
            
            public const int Reminders = 2131886803;
            
            public const int removeText = 2131886804;
            
            public const int repeatpassword = 2131886805;
            
            public const int repeatpin = 2131886806;
            
            public const int save = 2131886807;
            
            public const int save_on_device = 2131886808;
            
            public const int saveFile = 2131886809;
            
            public const int sd = 2131886810;
            
            public const int see_faq = 2131886811;
            
            public const int select_calendars_dialog_title = 2131886812;
            
            public const int settings_customize = 2131886813;
            
            public const int settings_database = 2131886814;
            
            public const int settings_feeds = 2131886815;
            
            public const int settings_font_family_default = 2131886816;
            
            public const int settings_general = 2131886817;
            
            public const int settings_notifications = 2131886818;
            
            public const int settings_personalization = 2131886819;
            
            public const int settings_reset = 2131886820;
            
            public const int settings_theme_dark = 2131886821;
            
            public const int settings_theme_light = 2131886822;
            
            public const int settings_theme_system_default = 2131886823;
            
            public const int shareEntryWithOtherApps = 2131886824;
            
            public const int shareFile = 2131886825;
            
            public const int show_plugin = 2131886826;
            
            public const int stat_avg_rating = 2131886827;
            
            public const int stat_avg_words_per_entry = 2131886828;
            
            public const int stat_database_size = 2131886829;
            
            public const int stat_max_words_per_entry = 2131886830;
            
            public const int stat_min_words_per_entry = 2131886831;
            
            public const int stat_most_tagged_person = 2131886832;
            
            public const int stat_most_used_tag = 2131886833;
            
            public const int stat_num_entries = 2131886834;
            
            public const int stat_num_media_audios = 2131886835;
            
            public const int stat_num_media_photos = 2131886836;
            
            public const int stat_num_media_total = 2131886837;
            
            public const int stat_num_media_videos = 2131886838;
            
            public const int stat_words_total = 2131886839;
            
            public const int successLogout = 2131886840;
            
            public const int sun = 2131886841;
            
            public const int systemFont = 2131886842;
            
            public const int tags = 2131886843;
            
            public const int tags_new_title = 2131886844;
            
            public const int tags_type_number = 2131886845;
            
            public const int tags_type_value = 2131886846;
            
            public const int template_discard = 2131886847;
            
            public const int template_discard_title = 2131886848;
            
            public const int template_new = 2131886849;
            
            public const int templates_add_title = 2131886850;
            
            public const int templates_edit_title = 2131886851;
            
            public const int text = 2131886852;
            
            public const int textCancel = 2131886853;
            
            public const int textOk = 2131886854;
            
            public const int thanks_iap = 2131886855;
            
            public const int timeframe = 2131886856;
            
            public const int toast_dataExported = 2131886857;
            
            public const int toast_dataImported = 2131886858;
            
            public const int toast_dataImportFailed = 2131886859;
            
            public const int toast_dataReset = 2131886860;
            
            public const int today = 2131886861;
            
            public const int tools_close = 2131886862;
            
            public const int tools_help = 2131886863;
            
            public const int tools_ok = 2131886864;
            
            public const int tracker = 2131886865;
            
            public const int trackerNew = 2131886866;
            
            public const int TranscodingAudio = 2131886867;
            
            public const int TranscodingError = 2131886868;
            
            public const int TranscodingVideo = 2131886869;
            
            public const int trialEndedMessage = 2131886870;
            
            public const int trialEndedTitle = 2131886871;
            
            public const int unlock_with_biometrics = 2131886872;
            
            public const int weather = 2131886873;
            
            static String() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private String() {
            }
        }
    }
}
