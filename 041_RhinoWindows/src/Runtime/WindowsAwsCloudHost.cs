using System;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

using Rhino;
using Rhino.Marketplace;
using Rhino.Runtime;

using RhinoWindows.Runtime;

using Environment = System.Environment;

namespace RhinoWindows.Runtime
{
    /// <summary>
    /// Entitlement gate and usage metering for marketplace instances; every state change runs under
    /// m_lock.
    /// </summary>
    class WindowsAwsCloudHost : ICloudHost
    {
        /// <summary>
        /// A task heartbeat older than this counts as a dead task, and Rhino then reports the usage
        /// itself.
        /// </summary>
        const int TaskHeartbeatStaleMinutes = 15;
        const int StartupGraceMinutes = 15;
        const string MarketplaceProductCode = "YOUR_MARKETPLACE_PRODUCT_CODE";

        private readonly object m_lock = new object();
        private bool m_entitled = false;
        private string? m_deny_reason = null;
        private string? m_signature = null;
        private bool m_applies_to_this_instance = false;
        private string? m_verified_region = null;
        // pendingTime from the signed identity document (ticks) — identical on every
        // instance of the same run, stable across Rhino reloads on one instance.
        private long m_instance_boot_ts = 0;
        private int m_billing_vcpu = 0;
        private CloudHostEntitlementState m_state = CloudHostEntitlementState.OpenSource;
        private Timer? m_tick_timer;
        private bool m_tick_started = false;


        public bool IsEntitled => m_entitled;

        public string? DenyReason => m_deny_reason;

        public string? Signature => m_signature;

        public bool AppliesToThisInstance => m_applies_to_this_instance;

        public CloudHostEntitlementState EntitlementState => m_state; 

        public void CheckEntitlement()
        {
            lock (m_lock) { DoCheck(); }
        }

        private void DoCheck()
        {
            // Reset for idempotent re-runs.
            m_entitled = false;
            m_deny_reason = null;
            m_signature = null;
            m_applies_to_this_instance = false;
            m_verified_region = null;
            m_instance_boot_ts = 0;
            m_billing_vcpu = 0;
            m_state = CloudHostEntitlementState.OpenSource;

            // Called for its side effect of filling the identity document properties read below.
            HostUtils.RunningInEC2();
            string? doc = HostUtils.EC2IdentityDocument;
            string? pkcs7 = HostUtils.EC2IdentityDocumentPkcs7;

            // The plain substring test only decides whether the gate applies; authenticity is
            // checked by the PKCS7 signature afterwards.
            if (string.IsNullOrEmpty(doc) || doc.IndexOf("\"marketplaceProductCodes\"", StringComparison.Ordinal) < 0)
            {
                // Not an AMI-launched instance, or one without the seller's
                // product code baked in. Gate is not applicable.
                return;
            }

            // Our own product code; an instance carrying only a different
            // product is not gated here.
            if (doc.IndexOf("\"" + MarketplaceProductCode + "\"", StringComparison.Ordinal) < 0)
            {
                Rhino.Runtime.HostUtils.DebugString("[marketplace] instance has marketplaceProductCodes but not ours — gate not applicable");
                return;
            }

            // Reached only when both the product code field and this product's code are present.
            DoEntitlementCheck(doc, pkcs7);
        }

        // Separate NoInlining method so the JIT only resolves the marketplace
        // types referenced here (Pkcs7Verifier / ImdsClient / MeterUsageClient)
        // when we actually reach this point — i.e. only for AMI-launched instances.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoEntitlementCheck(string doc, string pkcs7)
        {
            // Set before verification so that a failed signature still counts as a gated instance
            // that has been denied.
            m_applies_to_this_instance = true;

            if (!Pkcs7Verifier.Verify(doc, pkcs7))
            {
                m_deny_reason = "identity document failed PKCS7 verification";
                m_state = CloudHostEntitlementState.UnregisteredMarketplaceAmi;
                LogClassification();
                SurfaceResult();
                return;
            }

            m_verified_region = ImdsClient.ExtractRegion(doc);

            // pendingTime is best-effort: missing/unparsable just means the
            // task-liveness heartbeat can't be anchored to this boot, which
            // is not worth failing entitlement over.
            try {
                m_instance_boot_ts = ImdsClient.ExtractPendingTimeTicks(doc);
            } catch (Exception ex) {
                Rhino.Runtime.HostUtils.DebugString("[marketplace] pendingTime extraction failed: " + ex.Message);
            }
            // Logical vCPU for usage reporting (hourVcpus = this × 60).
            m_billing_vcpu = VcpuBilling.Resolve(
                ImdsClient.ExtractInstanceType(doc),
                Environment.ProcessorCount);

            m_entitled = true;
            m_state = CloudHostEntitlementState.EntitledMarketplaceAmi;

            // The dry run checks the subscription without billing, so only a definitive deny
            // revokes entitlement.
            MeterUsageClient.Result merr = MeterUsageClient.Submit(
                DateTime.UtcNow,
                quantity: 1,
                isDryRun: true,
                m_verified_region,
                out string? recordId,
                out string? meterErrorMessage);
            if (merr == MeterUsageClient.Result.Denied)
            {
                m_entitled = false;
                m_deny_reason = meterErrorMessage;
                m_state = CloudHostEntitlementState.UnregisteredMarketplaceAmi;
                LogClassification();
                SurfaceResult();
                return;
            }
            if (merr == MeterUsageClient.Result.Transient)
            {
                // Transient/malformed — treat entitled but log; no retries.
                HostUtils.AppendToLog("RHINO_MARKETPLACE: startup DryRun transient — failing open. " + meterErrorMessage);
            }

            LogClassification();
            SurfaceResult();

            // With no boot timestamp, every state file would look like it came from another boot,
            // so metering never starts.
            if (m_instance_boot_ts == 0)
            {
                // Can't anchor the liveness heartbeat to a trusted boot
                // timestamp — skip task-death detection.
                return;
            }
            EnsureTickStarted();
        }

        private void EnsureTickStarted()
        {
            // Re-running the check never creates a second timer.
            if (m_tick_started) return;
            m_tick_started = true;
            // First tick after one minute, then once a minute.
            m_tick_timer = new Timer(_ => { try { OnTick(); } catch { } }, null,
                TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
        }

        private void OnTick()
        {
            lock (m_lock)
            {
                // Stops ticking in effect once a later check finds the gate does not apply.
                if (!m_applies_to_this_instance) return;
                DoTick();
            }
        }

        // Decision-then-emit split: the state-file lock is dropped before any
        // MeterUsage call; the cover re-acquires it and re-evaluates the file.
        private void DoTick()
        {
            DateTime now = DateTime.UtcNow;
            // The current hour truncated to its start; 10:37:12 UTC becomes 10:00:00.
            long currentHour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).Ticks;
            int minuteOfHour = now.Minute;
            // Falls back to the local processor count when billing resolution gave zero.
            int vcpuCount = m_billing_vcpu > 0 ? m_billing_vcpu : Environment.ProcessorCount;

            string statePath = ResolveStateFilePath();
            StateFile? file = null;
            bool needsCover = false;
            bool tamperReinitDone = false;

            using (FileStream? fs = TryAcquireStateLock(statePath, TimeSpan.FromSeconds(5)))
            {
                if (fs is null)
                {
                    // Contention fail-open: skip this tick silently. Next tick retries.
                    return;
                }

                bool tamper = false;
                string? tamperReason = null;
                try
                {
                    file = StateFile.ReadAndVerify(fs);
                    // The state file is trusted only for the boot it was written in.
                    if (file.InstanceBootTs != m_instance_boot_ts)
                    {
                        // AMI snapshot restore or a file from a different boot.
                        tamper = true;
                        tamperReason = "instance_boot_ts mismatch (restore or different-boot attack)";
                    }
                    else if (file.HourUtcTicks > currentHour)
                    {
                        // Backward clock step or forged file: refuse to
                        // compute under a future hour.
                        tamper = true;
                        tamperReason = "file.hour_utc is in the future (backward clock or forged file)";
                    }
                }
                catch (TamperDetectedException tde)
                {
                    tamper = true;
                    tamperReason = tde.Message;
                }
                catch (FileNotFoundException)
                {
                    tamper = true;
                    tamperReason = "state file missing";
                }

                if (tamper)
                {
                    // Fresh record stamped at currentHour, flagged as tamper-pending.
                    long beat = file is not null ? file.LastTaskBeat : 0;
                    file = StateFile.CreateInitialRecord(currentHour, m_instance_boot_ts);
                    file.TamperPending = true;
                    file.LastTaskBeat = beat;
                    file.MarkMinute(minuteOfHour);
                    file.Write(fs);
                    tamperReinitDone = true;
                    HostUtils.AppendToLog("RHINO_MARKETPLACE: WARN tamper detected — " + tamperReason);

                    if (!IsTaskAlive(file, now))
                    {
                        needsCover = true;
                    }
                    else
                    {
                        // Task alive despite tamper — leave the fresh record in
                        // place; just release the lock.
                        return;
                    }
                }
                else
                {
                    if (!IsTaskAlive(file, now))
                    {
                        WorkToReport.Result target = WorkToReport.Evaluate(file, currentHour, vcpuCount);
                        if (target.WorkKind != WorkToReport.Kind.None)
                            needsCover = true;
                    }

                    if (!needsCover)
                    {
                        // Minutes are marked only within the recorded hour; a file from an earlier
                        // hour is rewritten unchanged until a cover rolls it forward.
                        if (file.HourUtcTicks == currentHour)
                            file.MarkMinute(minuteOfHour);
                        file.Write(fs);
                        return;
                    }
                }
            } // lock dropped before any network I/O

            if (!needsCover) return;

            // DoCover re-reads the file under a fresh lock, because another process may have
            // changed it while the network call was pending.
            DoCover(statePath, currentHour, minuteOfHour, vcpuCount, tamperReinitDone);
        }

        private bool IsTaskAlive(StateFile file, DateTime now)
        {
            long staleTicks = TimeSpan.FromMinutes(TaskHeartbeatStaleMinutes).Ticks;
            // For example, a beat 14 minutes old counts as alive and one 16 minutes old does not.
            if (file.LastTaskBeat != 0 && (now.Ticks - file.LastTaskBeat) <= staleTicks)
                return true; // a recent lastTaskBeat indicates a live task
            // lastTaskBeat==0 is normal until the first task heartbeat: grant a
            // startup grace period counted from this instance's boot.
            if (file.LastTaskBeat == 0 && m_instance_boot_ts != 0)
            {
                long startupGrace = TimeSpan.FromMinutes(StartupGraceMinutes).Ticks;
                // For example, an instance that booted 10 minutes ago, with no beat yet, gets 5
                // more minutes before Rhino starts reporting.
                if ((now.Ticks - m_instance_boot_ts) < startupGrace)
                    return true; // no beat yet, still within the startup grace — don't cover yet
            }
            return false;
        }

        private void DoCover(string path, long currentHour, int minuteOfHour, int vcpuCount, bool tamperReinitDone)
        {
            using (FileStream? fs = TryAcquireStateLock(path, TimeSpan.FromSeconds(5)))
            {
                if (fs is null) return; // contention fail-open — next tick retries

                StateFile file;
                try
                {
                    file = StateFile.ReadAndVerify(fs);
                }
                catch (TamperDetectedException)
                {
                    // Don't call the API with numbers we can't attest to.
                    return;
                }
                catch (FileNotFoundException)
                {
                    return;
                }

                WorkToReport.Kind workKind;
                long submitHour;
                int quantity;

                if (tamperReinitDone)
                {
                    // The tamper path already wrote a current-hour tamperPending
                    // file; Rhino covers that same hour directly.
                    if (!file.TamperPending || file.HourUtcTicks != currentHour)
                    {
                        // Another process got here first — let the next tick
                        // re-evaluate normally.
                        return;
                    }
                    workKind = WorkToReport.Kind.Current;
                    submitHour = currentHour;
                    // A tampered hour is billed in full, because its earlier minutes cannot be
                    // attested.
                    quantity = 60 * vcpuCount;
                }
                else
                {
                    WorkToReport.Result target = WorkToReport.Evaluate(file, currentHour, vcpuCount);
                    workKind = target.WorkKind;
                    submitHour = target.SubmitHourTicks;
                    quantity = target.SubmitQuantity;
                }

                if (workKind == WorkToReport.Kind.None)
                    return; // nothing left to report

                // Discard and Stale both roll the file forward to the current hour without calling
                // the metering service.
                if (workKind == WorkToReport.Kind.Discard || workKind == WorkToReport.Kind.Stale)
                {
                    if (workKind == WorkToReport.Kind.Stale)
                    {
                        // Stale hour: drop it, record a drop signal and log
                        // the lost vcpu-minutes.
                        DropSignal.Record(file.HourUtcTicks, quantity, "rhino-cover", meterRecordId: null);
                        HostUtils.AppendToLog(string.Format("RHINO_MARKETPLACE: WARN Rhino covering — dropped stale hour {0:o}, {1} vcpu-minutes lost",
                            new DateTime(file.HourUtcTicks, DateTimeKind.Utc), quantity));
                    }
                    file.HourUtcTicks = currentHour;
                    file.MinuteBitmap = 0;
                    file.MarkMinute(minuteOfHour);
                    file.LastRhinoCover = DateTime.UtcNow.Ticks;
                    file.Write(fs);
                    return;
                }

                // WorkKind is Current or Orphaned — real emission.
                MeterUsageClient.Result r = MeterUsageClient.Submit(
                    new DateTime(submitHour, DateTimeKind.Utc),
                    quantity,
                    isDryRun: false,
                    m_verified_region,
                    out string? recordId,
                    out string? errorMessage);

                // State advances only on Ok, so a transient failure resubmits the same hour on the
                // next tick.
                switch (r)
                {
                    case MeterUsageClient.Result.Ok:
                        if (!string.IsNullOrEmpty(recordId))
                        {
                            m_signature = "meterRecordId=" + recordId;
                        }
                        file.HourUtcTicks = currentHour;
                        file.MinuteBitmap = 0;
                        if (workKind == WorkToReport.Kind.Current)
                            file.TamperPending = false; // never cleared on an Orphaned submit
                        file.MarkMinute(minuteOfHour);
                        file.LastRhinoCover = DateTime.UtcNow.Ticks;
                        file.Write(fs);
                        HostUtils.AppendToLog(string.Format(
                            "RHINO_MARKETPLACE: Rhino covered dead task — MeterUsage(hour={0:o}, qty={1}, kind={2}, recordId={3})",
                            new DateTime(submitHour, DateTimeKind.Utc), quantity, workKind, recordId ?? "-"));
                        break;

                    case MeterUsageClient.Result.Transient:
                        HostUtils.AppendToLog("RHINO_MARKETPLACE: Rhino cover transient failure (" + errorMessage + "); state NOT advanced, next tick will retry");
                        break;

                    case MeterUsageClient.Result.Denied:
                        // Revocation is not published to the environment here; it is visible only
                        // through the properties.
                        m_entitled = false;
                        m_deny_reason = errorMessage;
                        m_state = CloudHostEntitlementState.UnregisteredMarketplaceAmi;
                        HostUtils.AppendToLog("RHINO_MARKETPLACE: Rhino cover definitive deny (" + errorMessage + "); subscription cancelled?");
                        break;
                }
            }
        }

        private static string ResolveStateFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "TelteRa",
                "marketplace.state");
        }

        /// <summary>
        /// The exclusive share mode makes the open handle act as a cross-process lock on the file.
        /// </summary>
        private static FileStream? TryAcquireStateLock(string path, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                }
                catch (FileNotFoundException)
                {
                    // No state file yet: try to create it.
                    try
                    {
                        // CreateNew makes exactly one racing process the creator; the others loop
                        // and open the existing file.
                        return new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException) { /* lost the CreateNew race — retry normally */ }
                }
                catch (IOException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(50);
                    continue;
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        private void SurfaceResult()
        {
            // Publish the result to the process environment.
            Environment.SetEnvironmentVariable("RHINO_MARKETPLACE_STATE", m_state.ToString(), EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("RHINO_MARKETPLACE_APPLIES", m_applies_to_this_instance ? "1" : "0", EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("RHINO_MARKETPLACE_ENTITLED", m_entitled ? "1" : "0", EnvironmentVariableTarget.Process);
            // Setting a variable to null removes it, so deny details appear only while the
            // instance is not entitled.
            Environment.SetEnvironmentVariable("RHINO_MARKETPLACE_DENY_REASON", m_entitled ? null : m_deny_reason, EnvironmentVariableTarget.Process);
            Environment.SetEnvironmentVariable("RHINO_MARKETPLACE_METER_RESULT", (m_entitled && !string.IsNullOrEmpty(m_signature)) ? m_signature : null, EnvironmentVariableTarget.Process);
        }

        private void LogClassification()
        {
            string? instance_id = Environment.GetEnvironmentVariable("RHINO_EC2_INSTANCE_ID");
            string msg = $"[marketplace] state={m_state} region={m_verified_region} instance={instance_id}"
                + (string.IsNullOrEmpty(m_deny_reason) ? "" : " reason=" + m_deny_reason);
            Rhino.Runtime.HostUtils.DebugString(msg);
            HostUtils.AppendToLog("RHINO_MARKETPLACE: " + msg);
        }
    }
}
