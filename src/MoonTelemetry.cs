/*
 * Collects telemetry events from any thread and delivers them in batches of JSON through a web
 * request, using a background worker thread plus a per-frame Unity update hook. Send and Post push
 * events onto a locked intake queue. The worker drains that queue, caps the pending backlog,
 * serializes a batch's worth into one JSON array and registers a request object in a shared list.
 * Each frame, the main-thread hook sends every ready request, and its response callback either
 * marks the request done or flags a retry, which the worker honours after a delay. StartThread
 * must run before any event moves; StopThread, application quit and domain unload stop the worker
 * and join it.
 */
using Il2CppDummyDll;
using Moon;
using Moon.JsonBuilder;
using Moon.Network.Web;
using Moon.Telemetry.Web;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// All state is static, so the process has a single pipeline whose fields are shared between
/// callers of Send, the worker thread and the main-thread update.
/// </summary>
[Token(Token = "0x2000019")]
public class MoonTelemetry {
    /// <summary>
    /// When nonzero, this replaces every real HTTP status in the response callback; for example,
    /// 500 makes each send count as a failure and walk through the retry path.
    /// </summary>
    [Token(Token = "0x400002F")]
    [FieldOffset(Offset = "0x0")]
    public static int DEBUG_RESPONSE_CODE;
    [Token(Token = "0x4000030")]
    public const string UNINITIALIZED_STRING = "uninitialized";
    [Token(Token = "0x4000031")]
    public const int UNINITIALIZED_INT = -1;
    [Token(Token = "0x4000032")]
    public const string NOT_IMPLEMENTED_STRING = "not implemented";
    [Token(Token = "0x4000033")]
    public const int NOT_IMPLEMENTED_INT = -2;
    /// <summary>
    /// Together with ShowLogs, gates the log line written on each state change.
    /// </summary>
    [Token(Token = "0x4000034")]
    [FieldOffset(Offset = "0x4")]
    public static bool DEBUG;
    [Token(Token = "0x4000035")]
    [FieldOffset(Offset = "0x8")]
    public static int SLEEP_INTERVAL_SECONDS;
    /// <summary>
    /// Intake queue filled by Post from any thread; it is always locked because the worker empties
    /// it concurrently.
    /// </summary>
    [Token(Token = "0x4000036")]
    [FieldOffset(Offset = "0x10")]
    private static Queue<object> postDataQueue;
    /// <summary>
    /// Maps each event Type to an id in order of first sighting: the first type sent gets 1, the
    /// next new type 2, and so on.
    /// </summary>
    [Token(Token = "0x4000037")]
    [FieldOffset(Offset = "0x18")]
    private static Dictionary<Type, int> typeIDTable;
    /// <summary>
    /// Shared counter advanced with Interlocked in Send, so the first event gets 1 and concurrent
    /// callers never share a number.
    /// </summary>
    [Token(Token = "0x4000038")]
    [FieldOffset(Offset = "0x20")]
    private static int sequenceID;
    [Token(Token = "0x4000039")]
    [FieldOffset(Offset = "0x28")]
    private static EndPointSettings maelstromSettings;
    /// <summary>
    /// Events waiting for a batch; only the worker touches it, and it is capped at
    /// MaxElementsInQueue.
    /// </summary>
    [Token(Token = "0x400003A")]
    [FieldOffset(Offset = "0x30")]
    private static Queue<MaelstromEvent> pendingEvents;
    /// <summary>
    /// Worker-only staging queue, so the intake lock is held just while items move, not while they
    /// are initialized.
    /// </summary>
    [Token(Token = "0x400003B")]
    [FieldOffset(Offset = "0x38")]
    private static Queue<object> bufferDataQueue;
    /// <summary>
    /// Batches in flight, shared between the worker (which adds and removes) and the main-thread
    /// update (which sends); every access takes its lock.
    /// </summary>
    [Token(Token = "0x400003C")]
    [FieldOffset(Offset = "0x40")]
    private static List<SendRequestData> requests;
    [Token(Token = "0x400003D")]
    [FieldOffset(Offset = "0x48")]
    private static StringBuilder eventBatchBuilder;
    [Token(Token = "0x400003E")]
    [FieldOffset(Offset = "0x50")]
    private static StringBuilder errorMessageBuilder;
    [Token(Token = "0x400003F")]
    [FieldOffset(Offset = "0x58")]
    private static bool useAuth;
    /// <summary>
    /// Last stage the worker reported, readable through CurrentState.
    /// </summary>
    [Token(Token = "0x4000040")]
    [FieldOffset(Offset = "0x5C")]
    private static State s_currentState;
    [Token(Token = "0x4000041")]
    [FieldOffset(Offset = "0x60")]
    private static bool s_isInited;
    [Token(Token = "0x4000042")]
    [FieldOffset(Offset = "0x68")]
    private static Thread m_moonTelemetryMainThread;
    [Token(Token = "0x4000043")]
    [FieldOffset(Offset = "0x70")]
    private static bool s_isThreadStarted;
    [Token(Token = "0x4000044")]
    [FieldOffset(Offset = "0x71")]
    private static bool s_doThread;
    /// <summary>
    /// Starts false as a static default, so Send drops every event until AllowTelemetry is set to
    /// true.
    /// </summary>
    [Token(Token = "0x4000045")]
    [FieldOffset(Offset = "0x72")]
    private static bool m_allowTelemetry;
    /// <summary>
    /// Pause after a batch that got a 2xx answer; set from the settings in the static constructor.
    /// </summary>
    [Token(Token = "0x4000046")]
    [FieldOffset(Offset = "0x78")]
    private static TimeSpan m_standard_delay;
    /// <summary>
    /// Pause after a failed batch and before each retry.
    /// </summary>
    [Token(Token = "0x4000047")]
    [FieldOffset(Offset = "0x80")]
    private static TimeSpan m_fail_delay;
    [Token(Token = "0x4000048")]
    [FieldOffset(Offset = "0x88")]
    private static TimeSpan m_delay;
    [Token(Token = "0x4000049")]
    [FieldOffset(Offset = "0x90")]
    private static Stopwatch m_stopWatch;
    /// <summary>
    /// Loop counter of the batching step; afterwards it holds the number of events in the last
    /// batch.
    /// </summary>
    [Token(Token = "0x400004A")]
    [FieldOffset(Offset = "0x98")]
    private static int s_eventsInBatch;
    /// <summary>
    /// Incremented in the response callback; the worker compares it with a snapshot to tell whether
    /// its batch succeeded.
    /// </summary>
    [Token(Token = "0x400004B")]
    [FieldOffset(Offset = "0x9C")]
    private static int s_successfulRequests;
    [Token(Token = "0x400004C")]
    [FieldOffset(Offset = "0xA0")]
    private static int s_failedRequests;
    [Token(Token = "0x400004D")]
    [FieldOffset(Offset = "0xA8")]
    private static Action s_onStartThread;
    [Token(Token = "0x400004E")]
    [FieldOffset(Offset = "0xB0")]
    private static Action s_onStopThread;
    /// <summary>
    /// Total responses of any status, counted under the response-code lock.
    /// </summary>
    [Token(Token = "0x400004F")]
    [FieldOffset(Offset = "0xB8")]
    private static int m_totalSends;
    /// <summary>
    /// High-water marks of the pending backlog and of the intake queue, kept for diagnostics.
    /// </summary>
    [Token(Token = "0x4000050")]
    [FieldOffset(Offset = "0xBC")]
    private static int m_pendingEventsMaxCount;
    [Token(Token = "0x4000051")]
    [FieldOffset(Offset = "0xC0")]
    private static int m_postDataQueueMaxCount;
    /// <summary>
    /// Exception texts gathered from the worker and the update hook, drained by
    /// GetAndClearExceptions.
    /// </summary>
    [Token(Token = "0x4000052")]
    [FieldOffset(Offset = "0xC8")]
    private static List<string> m_exceptions;
    /// <summary>
    /// Maps each status code to the number of responses that carried it.
    /// </summary>
    [Token(Token = "0x4000053")]
    [FieldOffset(Offset = "0xD0")]
    private static Dictionary<int, int> m_responseCodesCount;
    /// <summary>
    /// IncludeFields is needed because the event envelope exposes public fields, which
    /// System.Text.Json skips by default.
    /// </summary>
    private static readonly JsonSerializerOptions s_eventJsonOptions = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// Keeps only letters, digits and underscores, so "Level-Start 2!" becomes "LevelStart2"; a
    /// name with none of these yields an empty string, and a null name throws on name.Length.
    /// </summary>
    [Token(Token = "0x600004D")]
    [Address(RVA = "0x7EFAAC0", Offset = "0x7EF98C0", VA = "0x187EFAAC0")]
    public static string CleanName(string name) {
        var clean = new StringBuilder(name.Length);
        foreach (char c in name) {
            if (char.IsLetterOrDigit(c) || c == '_') {
                clean.Append(c);
            }
        }
        return clean.ToString();
    }

    [Token(Token = "0x17000010")]
    public static State CurrentState {
        [Token(Token = "0x600004E")]
        [Address(RVA = "0x7EFAB70", Offset = "0x7EF9970", VA = "0x187EFAB70")]
        get {
            return s_currentState;
        }
    }

    /// <summary>
    /// The s_isInited flag makes this run only once. Quit and domain unload both route to
    /// StopThread, so the worker is joined before teardown. Reading Instance creates the hidden
    /// update object, whose Update drives PlaymodeUpdateSafe each frame; that is the only place
    /// requests are actually sent.
    /// </summary>
    [Token(Token = "0x6000051")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    private static void Init() {
        if (s_isInited) {
            return;
        }
        s_isInited = true;
        Application.quitting += OnApplicationQuit;
        AppDomain.CurrentDomain.DomainUnload += OnDomainUnload;
        PlaymodeUpdateDelegate.Instance.Init();
        PlaymodeUpdateDelegate.OnPlaymodeUpdate += PlaymodeUpdateSafe;
    }

    /// <summary>
    /// Always writes the state; it logs only when both DEBUG and ShowLogs are set.
    /// </summary>
    [Token(Token = "0x6000052")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    private static void ChangeState(State state) {
        s_currentState = state;
        if (DEBUG && maelstromSettings.ShowLogs) {
            Debug.Log("MoonTelemetry: " + state);
        }
    }

    /// <summary>
    /// Skips the write and the log when the state is unchanged; the worker uses it for POSTING
    /// because the idle loop re-enters that state every 10 ms.
    /// </summary>
    [Token(Token = "0x6000053")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    private static void TryChangeState(State state) {
        if (s_currentState != state) {
            ChangeState(state);
        }
    }

    /// <summary>
    /// Init runs first so the update hook exists before any batch needs sending, and a second call
    /// while running returns early. Start hooks run on the caller's thread before the worker
    /// exists. IsBackground means the worker by itself does not keep the process alive.
    /// </summary>
    [Token(Token = "0x6000054")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    public static void StartThread() {
        Init();
        if (s_isThreadStarted) {
            return;
        }
        s_isThreadStarted = true;
        s_doThread = true;
        s_onStartThread?.Invoke();
        ChangeState(State.INIT);
        m_moonTelemetryMainThread = new Thread(MoonTelemetryMain) { IsBackground = true, Name = "MoonTelemetry" };
        m_moonTelemetryMainThread.Start();
    }

    /// <summary>
    /// Clearing s_doThread ends the worker's loops, including the send and timeout waits, which
    /// check it after every 10 ms sleep. Join then blocks the caller until the worker returns, and
    /// the stop hooks run after that. A batch still in flight is abandoned: the worker removes it
    /// from the request list without waiting for Done.
    /// </summary>
    [Token(Token = "0x6000055")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    public static void StopThread() {
        if (!s_isThreadStarted) {
            return;
        }
        s_isThreadStarted = false;
        s_doThread = false;
        m_moonTelemetryMainThread.Join();
        s_onStopThread?.Invoke();
    }

    [Token(Token = "0x17000011")]
    public static bool AllowTelemetry {
        [Token(Token = "0x6000056")]
        [Address(RVA = "0x7EFABD0", Offset = "0x7EF99D0", VA = "0x187EFABD0")]
        get {
            return m_allowTelemetry;
        }
        [Token(Token = "0x6000057")]
        [Address(RVA = "0x7EFAC30", Offset = "0x7EF9A30", VA = "0x187EFAC30")]
        set {
            m_allowTelemetry = value;
        }
    }

    /// <summary>
    /// Does nothing unless AllowTelemetry is true. With the proxy flag set, the event goes to the
    /// proxy and skips the queue entirely. Otherwise SynchronousInitialize runs on the calling
    /// thread, while AsynchronousInitialize runs later on the worker. The type id is looked up or
    /// assigned under a lock, and the name is stripped by CleanName before posting.
    /// </summary>
    [Token(Token = "0x6000058")]
    [Address(RVA = "0x7EFAC90", Offset = "0x7EF9A90", VA = "0x187EFAC90")]
    public static void Send(MoonTelemetryEvent moonTelemetryEvent) {
        if (!m_allowTelemetry) {
            return;
        }
        if (PlayFabSendingProxy.NewPostImpl) {
            PlayFabSendingProxy.Send(moonTelemetryEvent);
            return;
        }
        moonTelemetryEvent.SynchronousInitialize();
        int typeID;
        lock (typeIDTable) {
            if (!typeIDTable.TryGetValue(moonTelemetryEvent.GetType(), out typeID)) {
                typeID = typeIDTable.Count + 1;
                typeIDTable.Add(moonTelemetryEvent.GetType(), typeID);
            }
        }
        Post(typeID, CleanName(moonTelemetryEvent.Name), Interlocked.Increment(ref sequenceID), DateTime.UtcNow, moonTelemetryEvent);
    }

    /// <summary>
    /// Wraps the payload in the envelope that becomes one JSON array element, with the timestamp in
    /// the ISO 8601 round-trip "o" format. The worker later casts body to the event type and the
    /// serializable interface, so a payload of any other type throws there; the worker's catch
    /// records the exception and the event is lost. This method only enqueues, so events posted
    /// before the thread starts simply wait.
    /// </summary>
    [Token(Token = "0x6000059")]
    [Address(RVA = "0x7EFAD70", Offset = "0x7EF9B70", VA = "0x187EFAD70")]
    public static void Post(int typeID, string eventname, int sequenceID, DateTime timestampUTC, object payload) {
        var maelstromEvent = new MaelstromEvent {
            name = eventname,
            typeId = typeID,
            sequenceId = sequenceID,
            timestampUtc = timestampUTC.ToString("o"),
            body = payload
        };
        lock (postDataQueue) {
            postDataQueue.Enqueue(maelstromEvent);
            // Tracks the intake high-water mark while still inside the lock, so Count matches the
            // queue that just grew.
            m_postDataQueueMaxCount = Math.Max(m_postDataQueueMaxCount, postDataQueue.Count);
        }
    }

    /// <summary>
    /// Each iteration moves intake to staging, fills the pending queue up to its cap, builds a
    /// batch, hands it to the update hook, waits for Done or a retry, then pauses. Any exception is
    /// recorded and the loop continues after a 10 ms sleep.
    /// </summary>
    [Token(Token = "0x600005A")]
    [Address(RVA = "0x7EFAFE0", Offset = "0x7EF9DE0", VA = "0x187EFAFE0")]
    private static void MoonTelemetryMain() {
        while (s_doThread) {
            try {
                TryChangeState(State.POSTING);
                lock (postDataQueue) {
                    while (postDataQueue.Count > 0) {
                        bufferDataQueue.Enqueue(postDataQueue.Dequeue());
                    }
                }
                // Events beyond MaxElementsInQueue are dequeued and discarded: with the default of
                // 1000, an empty pending queue and 1200 staged, 200 are dropped without being
                // initialized.
                while (bufferDataQueue.Count > 0) {
                    var posted = (MaelstromEvent)bufferDataQueue.Dequeue();
                    if (pendingEvents.Count < maelstromSettings.MaxElementsInQueue) {
                        ((MoonTelemetryEvent)posted.body).AsynchronousInitialize();
                        pendingEvents.Enqueue(posted);
                    }
                }
                m_pendingEventsMaxCount = Math.Max(m_pendingEventsMaxCount, pendingEvents.Count);
                // With nothing to send, poll again in 10 ms instead of building an empty batch.
                if (pendingEvents.Count == 0) {
                    Sleep();
                    continue;
                }

                ChangeState(State.BATCHING);
                // Builds "[e1,e2,...]", with a comma before every element after the first. With
                // MaxBatchSize 100 and 250 pending, three passes send 100, 100 and 50.
                eventBatchBuilder.Clear().Append('[');
                for (s_eventsInBatch = 0; s_eventsInBatch < maelstromSettings.MaxBatchSize && pendingEvents.Count > 0; s_eventsInBatch++) {
                    var pending = pendingEvents.Dequeue();
                    var slot = new Slot();
                    ((ITelemetrySerializable)pending.body).Serialize(slot);
                    // The body writes itself to text through its own Serialize, and that text is
                    // re-parsed as a JsonNode so JsonSerializer writes it as a nested object
                    // instead of a quoted string.
                    pending.body = JsonNode.Parse(slot.ToString());
                    eventBatchBuilder.Append(s_eventsInBatch == 0 ? "" : ",").Append(JsonSerializer.Serialize(pending, s_eventJsonOptions));
                }
                var data = new SendRequestData(eventBatchBuilder.Append(']').ToString());

                ChangeState(State.SENDING);
                // Snapshot used after the wait to decide which pause follows.
                int successfulRequests = s_successfulRequests;
                lock (requests) {
                    requests.Add(data);
                }
                // The update hook does the actual sending; this thread only polls the flags. When
                // a failure flags a retry, the worker first waits the failure delay, then clears
                // ShouldRetry, which makes the request Ready again for the next frame.
                while (s_doThread && !data.Done) {
                    if (data.ShouldRetry) {
                        SetupTimeout(m_fail_delay);
                        ChangeState(State.SENDING);
                        data.ShouldRetry = false;
                    }
                    Sleep();
                }
                lock (requests) {
                    requests.Remove(data);
                }
                // A success has raised the counter past the snapshot and earns the standard pause
                // (1 s by default). A batch that gave up after its retries gets the failure pause
                // (2 s), and a stopped thread skips the wait entirely.
                SetupTimeout(s_successfulRequests > successfulRequests ? m_standard_delay : m_fail_delay);
            }
            catch (Exception e) {
                lock (m_exceptions) {
                    m_exceptions.Add(e.ToString());
                }
                Sleep();
            }
        }
    }

    /// <summary>
    /// Fixed 10 ms poll interval shared by all waits.
    /// </summary>
    [Token(Token = "0x600005B")]
    [Address(RVA = "0x7EFC650", Offset = "0x7EFB450", VA = "0x187EFC650")]
    private static void Sleep() {
        Thread.Sleep(10);
    }

    /// <summary>
    /// Polls the stopwatch in 10 ms steps until the delay passes or the thread is stopped; the
    /// default failure delay of 2 s is about 200 polls. The state reads TIMEOUT for the duration.
    /// </summary>
    [Token(Token = "0x600005C")]
    [Address(RVA = "0x7EFC660", Offset = "0x7EFB460", VA = "0x187EFC660")]
    private static void SetupTimeout(TimeSpan delay) {
        m_delay = delay;
        m_stopWatch.Restart();
        ChangeState(State.TIMEOUT);
        while (s_doThread && m_stopWatch.Elapsed < m_delay) {
            Sleep();
        }
    }

    /// <summary>
    /// Handlers run on the thread that calls StartThread, before the worker starts.
    /// </summary>
    [Token(Token = "0x14000001")]
    public static event Action OnStartThread {
        [Token(Token = "0x600005D")]
        [Address(RVA = "0x7EFC760", Offset = "0x7EFB560", VA = "0x187EFC760")]
        add {
            s_onStartThread += value;
        }
        [Token(Token = "0x600005E")]
        [Address(RVA = "0x7EFC870", Offset = "0x7EFB670", VA = "0x187EFC870")]
        remove {
            s_onStartThread -= value;
        }
    }

    /// <summary>
    /// Handlers run after the worker has been joined.
    /// </summary>
    [Token(Token = "0x14000002")]
    public static event Action OnStopThread {
        [Token(Token = "0x600005F")]
        [Address(RVA = "0x7EFC980", Offset = "0x7EFB780", VA = "0x187EFC980")]
        add {
            s_onStopThread += value;
        }
        [Token(Token = "0x6000060")]
        [Address(RVA = "0x7EFCA90", Offset = "0x7EFB890", VA = "0x187EFCA90")]
        remove {
            s_onStopThread -= value;
        }
    }

    [Token(Token = "0x6000061")]
    [Address(RVA = "0x7EFCBA0", Offset = "0x7EFB9A0", VA = "0x187EFCBA0")]
    private static void OnApplicationQuit() {
        StopThread();
    }

    [Token(Token = "0x6000062")]
    [Address(RVA = "0x7EFCBF0", Offset = "0x7EFB9F0", VA = "0x187EFCBF0")]
    private static void OnDomainUnload(object obj, EventArgs args) {
        StopThread();
    }

    /// <summary>
    /// Called each frame by the update object; exceptions from sending land in the same list as
    /// worker exceptions instead of escaping the frame's Update.
    /// </summary>
    [Token(Token = "0x6000063")]
    [Address(RVA = "0x7EFCC40", Offset = "0x7EFBA40", VA = "0x187EFCC40")]
    public static void PlaymodeUpdateSafe() {
        try {
            PlaymodeUpdate();
        }
        catch (Exception e) {
            lock (m_exceptions) {
                m_exceptions.Add(e.ToString());
            }
        }
    }

    /// <summary>
    /// A request is sent only when Ready, meaning it is not in flight, not done and not waiting out
    /// its retry delay, so each frame starts at most one send per batch.
    /// </summary>
    [Token(Token = "0x6000064")]
    [Address(RVA = "0x7EFCC90", Offset = "0x7EFBA90", VA = "0x187EFCC90")]
    private static void PlaymodeUpdate() {
        lock (requests) {
            foreach (var data in requests) {
                if (!data.Ready) {
                    continue;
                }
                data.Send(callback => {
                    int statusCode = DEBUG_RESPONSE_CODE != 0 ? DEBUG_RESPONSE_CODE : callback.Response.StatusCode;
                    lock (m_responseCodesCount) {
                        m_responseCodesCount.TryGetValue(statusCode, out int count);
                        m_responseCodesCount[statusCode] = count + 1;
                        m_totalSends++;
                    }
                    // Any 2xx status, such as 204, counts as delivered.
                    if (statusCode >= 200 && statusCode < 300) {
                        s_successfulRequests++;
                        data.Done = true;
                        return;
                    }
                    s_failedRequests++;
                    ShowResponseErrorLog(statusCode, data.RetryCount, callback.Error, callback.Request);
                    // With the default RetryCount of 3, a batch is sent at most four times.
                    // Failures at retry counts 0, 1 and 2 each schedule another try, and a fourth
                    // failure at count 3 marks the batch Done, so it is dropped.
                    if (data.RetryCount < maelstromSettings.RetryCount) {
                        data.RetryCount++;
                        data.ShouldRetry = true;
                    }
                    else {
                        data.Done = true;
                    }
                });
            }
        }
    }

    /// <summary>
    /// The Conditional attributes remove calls to this method unless UNITY_EDITOR or
    /// DEVELOPMENT_BUILD is defined. The message numbers tries from 1 and appends the sent batch,
    /// which it gets by reading the request body's "events" entry as gzip bytes and decoding it as
    /// UTF-8.
    /// </summary>
    [Token(Token = "0x6000065")]
    [Address(RVA = "0x7EFCF30", Offset = "0x7EFBD30", VA = "0x187EFCF30")]
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEVELOPMENT_BUILD")]
    private static void ShowResponseErrorLog(int statusCode, int tryCount, Exception error, IRequest request) {
        if (!maelstromSettings.ShowLogs) {
            return;
        }
        errorMessageBuilder.Clear()
            .Append("MoonTelemetry: the server answered ").Append(statusCode)
            .Append(" to try ").Append(tryCount + 1).Append(": ").Append(error?.Message)
            .AppendLine().Append(Encoding.UTF8.GetString(Decompress((byte[])request.DataReader.Body["events"])));
        Debug.LogWarning(errorMessageBuilder.ToString());
    }

    /// <summary>
    /// The using block disposes the gzip stream, and with it the source stream, after copying; the
    /// output stream stays readable for ToArray.
    /// </summary>
    [Token(Token = "0x6000066")]
    [Address(RVA = "0x7EFD320", Offset = "0x7EFC120", VA = "0x187EFD320")]
    private static byte[] Decompress(byte[] gzipData) {
        var output = new MemoryStream();
        using (var gzip = new GZipStream(new MemoryStream(gzipData), CompressionMode.Decompress)) {
            gzip.CopyTo(output);
        }
        return output.ToArray();
    }

    [Token(Token = "0x17000012")]
    public static int TotalSends {
        [Token(Token = "0x6000067")]
        [Address(RVA = "0x7EFD6A0", Offset = "0x7EFC4A0", VA = "0x187EFD6A0")]
        get {
            return m_totalSends;
        }
    }

    [Token(Token = "0x17000013")]
    public static int PendingEventsMaxCount {
        [Token(Token = "0x6000068")]
        [Address(RVA = "0x7EFD700", Offset = "0x7EFC500", VA = "0x187EFD700")]
        get {
            return m_pendingEventsMaxCount;
        }
    }

    [Token(Token = "0x17000014")]
    public static int PostDataQueueMaxCount {
        [Token(Token = "0x6000069")]
        [Address(RVA = "0x7EFD760", Offset = "0x7EFC560", VA = "0x187EFD760")]
        get {
            return m_postDataQueueMaxCount;
        }
    }

    /// <summary>
    /// Copies and clears under one lock, so no exception is lost or returned twice between the two
    /// steps.
    /// </summary>
    [Token(Token = "0x600006A")]
    [Address(RVA = "0x7EFD7C0", Offset = "0x7EFC5C0", VA = "0x187EFD7C0")]
    public static List<string> GetAndClearExceptions() {
        lock (m_exceptions) {
            var exceptions = new List<string>(m_exceptions);
            m_exceptions.Clear();
            return exceptions;
        }
    }

    /// <summary>
    /// Returns the live dictionary that the callback updates under its lock, not a copy.
    /// </summary>
    [Token(Token = "0x17000015")]
    public static Dictionary<int, int> ResponseCodesCount {
        [Token(Token = "0x600006B")]
        [Address(RVA = "0x7EFD860", Offset = "0x7EFC660", VA = "0x187EFD860")]
        get {
            return m_responseCodesCount;
        }
    }

    /// <summary>
    /// Defaults are batches of at most 100 events, a backlog capped at 1000, three retries, a 1 s
    /// pause after success and a 2 s pause after failure; both pauses are computed here once from
    /// the settings.
    /// </summary>
    [Token(Token = "0x600006C")]
    [Address(RVA = "0x7EFD8C0", Offset = "0x7EFC6C0", VA = "0x187EFD8C0")]
    static MoonTelemetry() {
        postDataQueue = new Queue<object>();
        bufferDataQueue = new Queue<object>();
        pendingEvents = new Queue<MaelstromEvent>();
        typeIDTable = new Dictionary<Type, int>();
        requests = new List<SendRequestData>();
        eventBatchBuilder = new StringBuilder();
        errorMessageBuilder = new StringBuilder();
        m_exceptions = new List<string>();
        m_responseCodesCount = new Dictionary<int, int>();
        m_stopWatch = new Stopwatch();
        maelstromSettings = new EndPointSettings {
            DelayBetweenBatches = 1f,
            MaxWaitPeriod = 2f,
            MaxBatchSize = 100,
            MaxElementsInQueue = 1000,
            RetryCount = 3,
            ShowLogs = true
        };
        m_standard_delay = TimeSpan.FromSeconds(maelstromSettings.DelayBetweenBatches);
        m_fail_delay = TimeSpan.FromSeconds(maelstromSettings.MaxWaitPeriod);
    }

    /// <summary>
    /// Envelope for one array element. Field names are written as they are, giving the properties
    /// name, typeId, sequenceId, timestampUtc and body. The body holds the event until batching,
    /// then the parsed JsonNode.
    /// </summary>
    [Serializable]
    [Token(Token = "0x200001A")]
    private class MaelstromEvent {

        [Token(Token = "0x4000054")]
        [FieldOffset(Offset = "0x10")]
        public string name;
        [Token(Token = "0x4000055")]
        [FieldOffset(Offset = "0x18")]
        public int typeId;
        [Token(Token = "0x4000056")]
        [FieldOffset(Offset = "0x1C")]
        public int sequenceId;
        [Token(Token = "0x4000057")]
        [FieldOffset(Offset = "0x20")]
        public string timestampUtc;
        [Token(Token = "0x4000058")]
        [FieldOffset(Offset = "0x28")]
        public object body;
    }

    /// <summary>
    /// Delays are in seconds. MaxBatchSize limits the events per request, MaxElementsInQueue limits
    /// the worker's backlog, and RetryCount counts the retries allowed after the first failure.
    /// </summary>
    [Serializable]
    [Token(Token = "0x200001B")]
    public class EndPointSettings {

        [Token(Token = "0x4000059")]
        [FieldOffset(Offset = "0x10")]
        public float DelayBetweenBatches;
        [Token(Token = "0x400005A")]
        [FieldOffset(Offset = "0x14")]
        public float MaxWaitPeriod;
        [Token(Token = "0x400005B")]
        [FieldOffset(Offset = "0x18")]
        public int MaxBatchSize;
        [Token(Token = "0x400005C")]
        [FieldOffset(Offset = "0x1C")]
        public int MaxElementsInQueue;
        [Token(Token = "0x400005D")]
        [FieldOffset(Offset = "0x20")]
        public int RetryCount;
        [Token(Token = "0x400005E")]
        [FieldOffset(Offset = "0x24")]
        public bool ShowLogs;
    }

    /// <summary>
    /// The worker cycles through POSTING, BATCHING, SENDING and TIMEOUT. INIT is set when the
    /// thread starts, and SENDING is set again after each retry delay.
    /// </summary>
    [Token(Token = "0x200001C")]
    public enum State : int {
        [Token(Token = "0x4000060")]
        INIT = 0,
        [Token(Token = "0x4000061")]
        POSTING = 1,
        [Token(Token = "0x4000062")]
        BATCHING = 2,
        [Token(Token = "0x4000063")]
        SENDING = 3,
        [Token(Token = "0x4000064")]
        TIMEOUT = 4
    }

    /// <summary>
    /// Tracks one batch's life: the response callback writes Done and ShouldRetry and the worker
    /// reads them, while m_isProcessing guards against a second send while one is in flight.
    /// </summary>
    [Token(Token = "0x200001D")]
    public class SendRequestData {

        [Token(Token = "0x4000065")]
        [FieldOffset(Offset = "0x10")]
        private string m_body;
        [Token(Token = "0x4000066")]
        [FieldOffset(Offset = "0x18")]
        public int RetryCount;
        [Token(Token = "0x4000067")]
        [FieldOffset(Offset = "0x1C")]
        public bool ShouldRetry;
        [Token(Token = "0x4000068")]
        [FieldOffset(Offset = "0x1D")]
        public bool Done;
        [Token(Token = "0x4000069")]
        [FieldOffset(Offset = "0x1E")]
        private bool m_isProcessing;
        [Token(Token = "0x400006A")]
        [FieldOffset(Offset = "0x20")]
        private MoonTelemetrySendRequest m_request;

        [Token(Token = "0x17000016")]
        public bool IsProcessing {
            [Token(Token = "0x600006F")]
            [Address(RVA = "0x7EFE0D0", Offset = "0x7EFCED0", VA = "0x187EFE0D0")]
            get {
                return m_isProcessing;
            }
        }

        [Token(Token = "0x17000017")]
        public bool Ready {
            [Token(Token = "0x6000070")]
            [Address(RVA = "0x7EFE0E0", Offset = "0x7EFCEE0", VA = "0x187EFE0E0")]
            get {
                return !m_isProcessing && !Done && !ShouldRetry;
            }
        }

        public SendRequestData(string body) {
            m_body = body;
        }

        /// <summary>
        /// m_isProcessing is cleared only after the callback has run, so any Done or ShouldRetry it
        /// sets is already in place when the request stops being in flight, and Ready never briefly
        /// turns true in between.
        /// </summary>
        [Token(Token = "0x6000072")]
        [Address(RVA = "0x7EFE0F0", Offset = "0x7EFCEF0", VA = "0x187EFE0F0")]
        public void Send(Action<MoonTelemetrySendCallback> callback = null) {
            m_isProcessing = true;
            GetRequest().Send(MoonTelemetryWebConfig.Communicator, result => {
                callback?.Invoke(result);
                m_isProcessing = false;
            });
        }

        /// <summary>
        /// Builds the request from the UTF-8 body on first use and reuses the same object for every
        /// retry.
        /// </summary>
        [Token(Token = "0x6000073")]
        [Address(RVA = "0x7EFE290", Offset = "0x7EFD090", VA = "0x187EFE290")]
        private MoonTelemetrySendRequest GetRequest() {
            if (m_request == null) {
                m_request = new MoonTelemetrySendRequest(Encoding.UTF8.GetBytes(m_body));
            }
            return m_request;
        }
    }
}

/// <summary>
/// When NewPostImpl is true, MoonTelemetry.Send routes events here instead of queuing them; with no
/// Proxy set, the event is discarded. NewPostImpl starts false.
/// </summary>
[Token(Token = "0x2000021")]
public static class PlayFabSendingProxy {

    [Token(Token = "0x400006F")]
    [FieldOffset(Offset = "0x0")]
    private static Action<MoonTelemetryEvent> m_proxy;
    [Token(Token = "0x4000070")]
    [FieldOffset(Offset = "0x8")]
    public static bool NewPostImpl;

    [Token(Token = "0x17000018")]
    public static Action<MoonTelemetryEvent> Proxy {
        [Token(Token = "0x600007C")]
        [Address(RVA = "0x7EFE890", Offset = "0x7EFD690", VA = "0x187EFE890")]
        get {
            return m_proxy;
        }
        [Token(Token = "0x600007D")]
        [Address(RVA = "0x7EFE8D0", Offset = "0x7EFD6D0", VA = "0x187EFE8D0")]
        set {
            m_proxy = value;
        }
    }

    [Token(Token = "0x600007E")]
    [Address(RVA = "0x7EFE920", Offset = "0x7EFD720", VA = "0x187EFE920")]
    public static void Send(MoonTelemetryEvent moonTelemetryEvent) {
        m_proxy?.Invoke(moonTelemetryEvent);
    }
}

/// <summary>
/// Hidden MonoBehaviour that gives static code a per-frame callback on the main thread.
/// </summary>
[Token(Token = "0x2000022")]
public class PlaymodeUpdateDelegate : MonoBehaviour {

    [Token(Token = "0x4000071")]
    [FieldOffset(Offset = "0x0")]
    private static Action s_onPlaymodeUpdate;
    [Token(Token = "0x4000072")]
    [FieldOffset(Offset = "0x8")]
    private static PlaymodeUpdateDelegate s_instance;

    [Token(Token = "0x14000003")]
    public static event Action OnPlaymodeUpdate {
        [Token(Token = "0x600007F")]
        [Address(RVA = "0x7EFE980", Offset = "0x7EFD780", VA = "0x187EFE980")]
        add {
            s_onPlaymodeUpdate += value;
        }
        [Token(Token = "0x6000080")]
        [Address(RVA = "0x7EFEA70", Offset = "0x7EFD870", VA = "0x187EFEA70")]
        remove {
            s_onPlaymodeUpdate -= value;
        }
    }

    /// <summary>
    /// Created on first read with its own GameObject, which is kept across scene loads. Unity's
    /// null check also treats a destroyed object as null, so a destroyed instance is recreated on
    /// the next read.
    /// </summary>
    [Token(Token = "0x17000019")]
    public static PlaymodeUpdateDelegate Instance {
        [Token(Token = "0x6000081")]
        [Address(RVA = "0x7EFEB60", Offset = "0x7EFD960", VA = "0x187EFEB60")]
        get {
            if (s_instance == null) {
                var gameObject = new GameObject("PlaymodeUpdateDelegate");
                s_instance = gameObject.AddComponent<PlaymodeUpdateDelegate>();
                DontDestroyOnLoad(gameObject);
            }
            return s_instance;
        }
    }

    /// <summary>
    /// The body is empty; calling it through Instance only forces that getter to create the object.
    /// </summary>
    [Token(Token = "0x6000082")]
    [Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000")]
    public void Init() {
    }

    /// <summary>
    /// Invokes every subscriber once per frame.
    /// </summary>
    [Token(Token = "0x6000083")]
    [Address(RVA = "0x7EFEE80", Offset = "0x7EFDC80", VA = "0x187EFEE80")]
    private void Update() {
        s_onPlaymodeUpdate?.Invoke();
    }

    [Token(Token = "0x6000085")]
    [Address(RVA = "0x7EFEF10", Offset = "0x7EFDD10", VA = "0x187EFEF10")]
    static PlaymodeUpdateDelegate() {
    }
}
