/*
 * Drives the monitoring client end to end against a local stub service. Each test writes a
 * layout-and-status XML file and starts the stub with that file's path. It then initialises the
 * data manager and communication controller singletons and registers a handler that records every
 * dispatched message. Tests poll with WaitUntil until the tree built from the layout, a raised
 * event or a recorded message shows the expected state. Dispose tears the singletons down and
 * clears the tree, so the next test starts from an empty root. Parallelization is off because
 * those singletons are shared by the whole process.
 */
using System.Globalization;
using System.Xml;
using Stubs.MonitorService;
using telneno.HWMonitor;
using Xunit;
using Record = telneno.HWMonitor.Record;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit creates a new instance for every test, so the constructor and Dispose run around each one
/// and every test gets its own temp folder and service.
/// </summary>
public class HWMonitorTests : IDisposable {

    /// <summary>
    /// One unit with one platform of two modules, each carrying two actuators; the four Location
    /// values are the platform's corners. The second module's TypeId "slave?" does not parse, and
    /// the first test expects Undefined for it.
    /// </summary>
    private const string UNIT =
        "<CommUnit Id=\"KCU-1\" TypeId=\"2\" TypeName=\"KCU\" Name=\"Living room\" Version=\"App:1.2;Boot:0.9\" AddressDescription=\"USB 1\" PlatformDiscoverable=\"1\">" +
        "<Platform Index=\"0\">" +
        "<Acm Index=\"0\" Id=\"A0\" TypeId=\"2\" TypeName=\"ACM\" Version=\"FW:3.1\" Serial=\"S0\" ModelName=\"ACM-2\">" +
        "<Actuator Index=\"0\" TypeId=\"1\" TypeName=\"Vertical\" Location=\"(-1,1)\" Stroke=\"1.5\" ModelName=\"V1\" />" +
        "<Actuator Index=\"1\" TypeId=\"1\" TypeName=\"Vertical\" Location=\"(1,1)\" Stroke=\"1.5\" ModelName=\"V1\" />" +
        "</Acm>" +
        "<Acm Index=\"1\" Id=\"A1\" TypeId=\"slave?\" TypeName=\"ACM\">" +
        "<Actuator Index=\"0\" TypeId=\"1\" TypeName=\"Vertical\" Location=\"(-1,-1)\" />" +
        "<Actuator Index=\"1\" TypeId=\"1\" TypeName=\"Vertical\" Location=\"(1,-1)\" />" +
        "</Acm></Platform></CommUnit>";

    /// <summary>
    /// Status fields hang at every level of the tree. The test expects the Category 2 field on
    /// actuator 0 to appear as a set alarm, and the Overall field with Value 20 on actuator 1 to
    /// colour that actuator Yellow.
    /// </summary>
    private const string STATUS =
        "<CommUnit Id=\"KCU-1\"><Field Category=\"0\" Id=\"1\" Name=\"Overall\" Value=\"0\" Description=\"OK\" />" +
        "<Platform Index=\"0\"><Field Category=\"0\" Id=\"2\" Name=\"Mode\" Value=\"3\" Description=\"Playing\" />" +
        "<Acm Index=\"0\"><Field Category=\"1\" Id=\"10\" Name=\"Temperature\" Type=\"float\" Value=\"41.5\" Unit=\"C\" />" +
        "<Actuator Index=\"0\"><Field Category=\"2\" Id=\"5\" Name=\"Overheat\" Value=\"1\" /></Actuator>" +
        "<Actuator Index=\"1\"><Field Category=\"0\" Id=\"1\" Name=\"Overall\" Value=\"20\" Description=\"Moving\" /></Actuator>" +
        "</Acm></Platform></CommUnit>";

    /// <summary>
    /// The path is given to the stub service, and rewriting this file through WriteLayout is how
    /// tests change what the service reports.
    /// </summary>
    private readonly string m_sLayoutFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "monitor.xml");
    private readonly MonitorService m_oService;
    private readonly Handler m_oHandler = new Handler();

    /// <summary>
    /// Messages are added on the dispatcher's thread while the test polls from its own thread, so
    /// both sides lock the list. Of copies a filtered array so callers can enumerate it without
    /// holding the lock.
    /// </summary>
    private class Handler : IDispatchable {
        public readonly List<IMessage> Messages = new List<IMessage>();
        public void HandleMessage(IMessage message) { lock (Messages) { Messages.Add(message); } }
        public T[] Of<T>() { lock (Messages) { return Messages.OfType<T>().ToArray(); } }
    }

    /// <summary>
    /// The layout file is written before the service is given its path. The handler is registered
    /// only after the controller's Init, because it needs the controller's dispatcher.
    /// </summary>
    public HWMonitorTests() {
        WriteLayout(UNIT, STATUS);
        m_oService = new MonitorService(MonitorService.PORT, m_sLayoutFile);
        DataManager.Instance.Init();
        CommunicationController.Instance.Init();
        CommunicationController.Instance.GetDispatcher.RegisterHandler(m_oHandler);
    }

    /// <summary>
    /// The root is cleared after the singletons are disposed, so a later WaitUntil(Unit != null)
    /// cannot pass on the previous test's tree; the service is stopped last.
    /// </summary>
    public void Dispose() {
        CommunicationController.Dispose();
        DataManager.Dispose();
        DataManager.Instance.ClearRoot();
        m_oService.Dispose();
    }

    /// <summary>
    /// Empty arguments produce empty Layout and Status elements; the removal test uses this to make
    /// the unit disappear.
    /// </summary>
    private void WriteLayout(string sLayout, string sStatus) {
        File.WriteAllText(m_sLayoutFile, "<TelneNo.HWMonitor><Layout>" + sLayout + "</Layout><Status>" + sStatus + "</Status></TelneNo.HWMonitor>");
    }

    /// <summary>
    /// SpinUntil polls for up to 10000 ms and returns false on timeout, which fails the test with
    /// "timed out".
    /// </summary>
    private static void WaitUntil(Func<bool> fCondition) {
        Assert.True(SpinWait.SpinUntil(fCondition, 10000), "timed out");
    }

    /// <summary>
    /// Null while there is no root or the root has no CommunicationUnit child; the ?. covers the
    /// missing root.
    /// </summary>
    private static CommunicationUnit Unit => DataManager.Instance.GetRoot?.Children.OfType<CommunicationUnit>().FirstOrDefault();

    [Fact]
    public void Connecting_ReadsTheLayoutIntoTheTree() {
        WaitUntil(() => Unit != null);

        CommunicationUnit oUnit = Unit;
        Assert.Equal("KCU-1", oUnit.Id);
        Assert.Equal(CommunicationUnitType.KCU, oUnit.TypeId);
        Assert.Equal("Living room", oUnit.Name);
        Assert.Equal("App:1.2;Boot:0.9", oUnit.Version);
        Platform oPlatform = (Platform)oUnit.Children.Single();
        Assert.Equal("KCU: KCU-1.1", oPlatform.GetKey());
        Assert.Equal(Platform.EConfiguration.e2Front2Back, oPlatform.GetConfiguration);
        Assert.Equal(4, oPlatform.GetVerticalActuatorCount);
        var aAcms = oPlatform.Children.Cast<ActuatorControlModule>().ToArray();
        Assert.Equal(ActuatorControlModule.ActuatorControlModuleType.ACMMaster, aAcms[0].TypeId);
        // A TypeId that does not parse leaves the module's type undefined.
        Assert.Equal(ActuatorControlModule.ActuatorControlModuleType.Undefined, aAcms[1].TypeId);
        Assert.Same(aAcms[0], oPlatform.GetMasterACM());
        Actuator oBackRight = aAcms[1].Children.Cast<Actuator>().Single(o => o.Index == 1);
        Assert.Equal(EVerticalPosition.eBack, oBackRight.Location.VerticalPosition);
        Assert.Equal(EHorizontalPosition.eRight, oBackRight.Location.HorizontalPosition);
        Assert.Equal(5, oBackRight.Location.IndexMotion);

        // A layout reply without CommUnitId is dropped.
        DataManager.Instance.HandleMessage(MessageFactory.Build("<Reply Cmd=\"GetLayout\" Error=\"0\"><CommUnit Id=\"OTHER\" /></Reply>"));
        Assert.Equal(new[] { "KCU-1" }, DataManager.Instance.GetRoot.Children.Cast<CommunicationUnit>().Select(o => o.Id));
    }

    [Fact]
    public void AStatusUpdate_SetsStatesMeasuresAndAlarmsColoursTheNodesAndRaisesGlobalStatusChanged() {
        int nRaised = 0;
        // The event may fire on another thread, so the counter is incremented with Interlocked and
        // read with Volatile.Read.
        EventHandler<GlobalStatusChangedEventArgs> fRaised = (s, e) => Interlocked.Increment(ref nRaised);
        DataManager.GlobalStatusChangedEvent += fRaised;
        try {
            // Waiting on both conditions keeps the assertions below from running before the status
            // has reached the unit's overall state.
            WaitUntil(() => Volatile.Read(ref nRaised) > 0 && Unit?.OverallState.Description == "OK");
        } finally {
            // The event is static, so the handler is detached even on timeout; otherwise it would
            // keep counting into later tests.
            DataManager.GlobalStatusChangedEvent -= fRaised;
        }

        Platform oPlatform = (Platform)Unit.Children.Single();
        Assert.Equal(Platform.EConfiguration.e2Front2Back, oPlatform.GetConfiguration);
        Assert.Equal("Playing", oPlatform.States.Single(o => o.Name == "Mode").Description);
        var oAcm = (ActuatorControlModule)oPlatform.Children.First();
        Assert.Equal(41.5, ((MesureFloat)oAcm.MesuresClone[10]).Value);
        Actuator[] aActuators = oAcm.Children.Cast<Actuator>().ToArray();
        Assert.True(aActuators[0].Alarms.Single().Value);
        Assert.Equal(Component.eAlarmColor.Red, aActuators[0].GetAlarmColor());
        // A transition is a warning, not an error.
        Assert.Equal(Component.eAlarmColor.Yellow, aActuators[1].GetAlarmColor());
        // The platform reports Red, the worst colour among its descendants here, while the second
        // module, which has no status fields, stays Green.
        Assert.Equal(Component.eAlarmColor.Red, oPlatform.GetAlarmColor());
        Assert.Equal(Component.eAlarmColor.Green, oPlatform.Children.Last().GetAlarmColor());
    }

    [Fact]
    public void ALayoutNotificationThatRemovesAModuleOrTheUnit_RemovesItAndRaisesNodeRemoved() {
        WaitUntil(() => Unit != null);
        // A layout that no longer lists a module drops it from its platform.
        WriteLayout(UNIT.Substring(0, UNIT.IndexOf("<Acm Index=\"1\"")) + "</Platform></CommUnit>", STATUS);
        WaitUntil(() => Unit?.Children.Single().Children.Count == 1);
        // A removal that arrives while there is no tree still asks for the layout again.
        DataManager.Instance.ClearRoot();
        DataManager.Instance.HandleMessage(MessageFactory.Build("<Notification Type=\"2\" CommUnitId=\"KCU-1\" />"));
        WaitUntil(() => Unit != null);

        bool bRemoved = false;
        EventHandler fRemoved = (s, e) => bRemoved = true;
        DataManager.NodeRemovedEvent += fRemoved;
        try {
            // An empty Layout element lists no unit, so the unit is removed from the root and
            // NodeRemovedEvent fires.
            WriteLayout("", "");
            WaitUntil(() => bRemoved);
        } finally {
            DataManager.NodeRemovedEvent -= fRemoved;
        }

        Assert.Empty(DataManager.Instance.GetRoot.Children);
        // After the removal, the handler is also expected to receive a layout-update notification
        // whose XML carries Type="2".
        WaitUntil(() => m_oHandler.Of<NotificationLayoutUpdateMessage>().Any(o => o.CommandXml.Contains("Type=\"2\"")));
    }

    [Fact]
    public void Enumerate_IsAnsweredForAKnownUnitAndRefusedForAnUnknownOne() {
        // One known and one unknown unit id. The two EnumerateMessage replies are expected in that
        // order, with errors 0 and 1.
        DataManager.UpdateEnumerate("KCU-1");
        DataManager.UpdateEnumerate("KCU-9");

        WaitUntil(() => m_oHandler.Of<EnumerateMessage>().Length == 2);
        Assert.Equal(new[] { 0, 1 }, m_oHandler.Of<EnumerateMessage>().Select(o => o.GetError()));
    }

    [Fact]
    public void TheSnapshotExport_HoldsTheLayoutAndTheStatus() {
        // The snapshot's Status part appears only once status has arrived, so the test waits for
        // it before checking both parts with XPath.
        WaitUntil(() => DataManager.Instance.XmlDocument.SelectSingleNode("TelneNo.HWMonitor/Status/CommUnit") != null);

        XmlDocument oSnapshot = DataManager.Instance.XmlDocument;
        Assert.NotNull(oSnapshot.SelectSingleNode("TelneNo.HWMonitor/Layout/CommUnit[@Id='KCU-1']/Platform/Acm/Actuator[@Location='(1,-1)']"));
        Assert.NotNull(oSnapshot.SelectSingleNode("TelneNo.HWMonitor/Status/CommUnit[@Id='KCU-1']/Platform/Acm/Actuator/Field[@Name='Overheat']"));
    }

    [Fact]
    public void ARecord_IsSavedAndPlayedBackAndTakesNewMessagesAfterASave() {
        WaitUntil(() => Unit != null);
        string sDir = Path.GetDirectoryName(m_sLayoutFile), sFile = Path.Combine(sDir, "record.dsmz");

        // A save after more than 10000 messages empties the buffer, which then takes new ones.
        for (int i = 0; i <= 10001; i++) {
            Record.Add(MessageFactory.Build("<Notification Type=\"1\" CommUnitId=\"" + i + "\" />"));
        }
        // The second save, holding only the message added after the first save, shows that the
        // buffer takes new messages again.
        Record.SaveRecord(Path.Combine(sDir, "full.dsmz"));
        Record.Add(MessageFactory.Build("<Notification Type=\"1\" CommUnitId=\"next\" />"));
        Record.SaveRecord(Path.Combine(sDir, "next.dsmz"));

        // Recorded where times are written with dots, and replayed with the unit's name intact.
        CultureInfo oCulture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
        try {
            // The unit name carries a "+" and a non-ASCII letter, which must come back unchanged
            // after saving and replaying.
            Record.Add(MessageFactory.Build("<Reply Cmd=\"GetLayout\" CommUnitId=\"KCU-1\" Error=\"0\">" + UNIT.Replace("Living room", "Salle + jeu é") + "</Reply>"));
            Record.SaveRecord(sFile);
        } finally {
            CultureInfo.CurrentCulture = oCulture;
        }
        string sReplayed = null;
        var oRecord = new Record();
        // The name is read when progress reaches 100, which the test takes as the end of the
        // replay.
        oRecord.Progress += (o, nValue, oDuration) => { if (nValue == 100) sReplayed = Unit?.Name; };
        oRecord.Start(sFile);
        WaitUntil(() => sReplayed != null);
        Assert.Equal("Salle + jeu é", sReplayed);
        // Waiting until recording mode ends keeps playback from spilling into the next test.
        WaitUntil(() => !Record.IsInRecord);
    }

    [Fact]
    public void ErrorClass_WritesItsLogAndHandsBackItsPath() {
        ErrorClass.GetInstance.Write("disk full on " + m_sLayoutFile);

        // Finish closes the log and returns its path, and Init reopens logging so later tests can
        // still write.
        string sLog = ErrorClass.GetInstance.Finish();
        ErrorClass.GetInstance.Init();

        Assert.StartsWith(ErrorClass.GetInstance.GetDefaultPath(), sLog);
        string sText = File.ReadAllText(sLog);
        Assert.Contains("disk full on " + m_sLayoutFile, sText);
        // Finish is expected to append this end-of-application line to the log.
        Assert.Contains("***** Application end at", sText);
    }

    [Fact]
    public void TheServiceGoingAway_ReachesTheHandlerAsLostConnectionAndItsReturnAsRestored() {
        WaitUntil(() => Unit != null);

        // Stopping the service should reach the handler as LOST_CONNECTION, with the service's
        // name in the message.
        m_oService.Dispose();
        WaitUntil(() => m_oHandler.Of<GetErrorMessage>().Any(o => o.Status == GetErrorMessage.StatusType.LOST_CONNECTION));
        Assert.Contains("TELNENO Monitor Service", m_oHandler.Of<GetErrorMessage>().First().Message);

        // A new service on the same port should bring CONNECTION_RESTORED; the using block stops
        // it again before Dispose runs.
        using (new MonitorService(MonitorService.PORT, m_sLayoutFile)) {
            WaitUntil(() => m_oHandler.Of<GetErrorMessage>().Any(o => o.Status == GetErrorMessage.StatusType.CONNECTION_RESTORED));
        }
        // What a record replays is built back from the text of the message.
        var oReplayed = (GetErrorMessage)MessageFactory.Build(m_oHandler.Of<GetErrorMessage>().First().CommandXml);
        Assert.Equal(GetErrorMessage.StatusType.LOST_CONNECTION, oReplayed.Status);
        // Text that is not a message builds to null, not to an exception.
        Assert.Null(MessageFactory.Build("not a message"));
    }
}
