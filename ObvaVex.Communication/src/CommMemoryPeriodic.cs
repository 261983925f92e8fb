/*
 * Replaces the base class's polled reads with a periodic read configured on the device. At start,
 * the merged read sections are split into pages no larger than the master's receive limit and
 * registered in send frames. Each cycle then reads every page and hands the bytes back to the
 * sections. CreatePages fixes the piece order that registration, the page reads and the final
 * slicing all follow. The pages field stays null until SetMemoryAreasForPeriodic has run.
 */
using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Communication
{
    public class CommMemoryPeriodic : CommMemory
    {
        /// <summary>
        /// Index is the page's key in the dictionary, and FirstSectionIndex is the running index of
        /// its first piece across all pages. Because this is a struct, a copy stored in the
        /// dictionary keeps the totals it had when copied but shares the same piece list.
        /// CreatePages replaces its local copy right after storing it, so the two stay consistent.
        /// </summary>
        protected struct PageInfo
        {
            public ushort Index;
            public ushort FirstSectionIndex;
            public uint TotalSize;
            public uint TotalSections;

            private List<MemorySectionInfo> sections;

            public PageInfo(ushort index, ushort firstSectionIndex)
            {
                this.Index = index;
                this.FirstSectionIndex = firstSectionIndex;
                this.TotalSize = 0;
                this.TotalSections = 0;
                this.sections = new List<MemorySectionInfo>();
            }

            public void AddSection(MemorySectionInfo section)
            {
                sections.Add(section);
                ++this.TotalSections;
                this.TotalSize += section.Size;
            }

            public IEnumerable<MemorySectionInfo> GetSections()
            {
                return this.sections;
            }
        }

        /// <summary>
        /// Cycle period in milliseconds; DoMonitoring compares it with the elapsed
        /// TotalMilliseconds.
        /// </summary>
        private const int DefaultInterval = 1000;

        public int Interval { get; set; } = DefaultInterval;

        private SortedDictionary<ushort, PageInfo> pages = null;

        public event EventHandler OnDataReady;
        public event EventHandler<string> OnError;

        public CommMemoryPeriodic(ICommMaster master) : base(master)
        {
            // With a zero hole, AddReadSection merges only sections with no gap between them, so
            // the periodic areas hold no unrequested bytes.
            this.maxHole = 0;
        }

        protected override void DoMonitoring()
        {
            string err = this.InitPeriodicMonitoring();
            // The handle is set before the error check, so WaitInitializationCompleted returns
            // even when setup fails; that error goes to OnError and no reading happens.
            this.initializationCompletedEvent.Set();
            if (!string.IsNullOrEmpty(err))
            {
                this.SetError(err);
                return;
            }

            this.maxHole = 0;
            if (this.monitorSections.Count > 0)
            {
                // Errors inside the loop are reported but do not stop it. OnDataReady is raised
                // every cycle, including after a failed read, which leaves the section values
                // unchanged.
                while (true)
                {
                    var cycleStartTime = DateTime.Now;
                    err = this.GetMemoryForPeriodic();
                    if (!string.IsNullOrEmpty(err))
                        this.SetError(err);

                    if (this.OnDataReady != null)
                        this.OnDataReady(this, new EventArgs());

                    this.OnFirstMonitoringCompleted();

                    // Sleeps only for the rest of the period: with Interval 1000 and a 300 ms
                    // cycle the delay is 700 ms, and a cycle longer than Interval starts the next
                    // one at once.
                    int timeToNextScan = this.Interval - (int)DateTime.Now.Subtract(cycleStartTime).TotalMilliseconds;

                    if (timeToNextScan > 0)
                        TaskUtils.Delay(timeToNextScan);
                }
            }
        }

        /// <summary>
        /// Copies the merged read sections only when they changed since the last copy. Cloning
        /// gives monitorSections its own composite objects for the pages built next.
        /// </summary>
        protected string InitPeriodicMonitoring()
        {
            lock (this.readSections)
            {
                if (this.monitorUpdate)
                {
                    // AtualizaArea de leitura de memória
                    this.monitorSections.Clear();
                    foreach (var section in this.readSections)
                        this.monitorSections.Add(section.Clone());
                    this.monitorUpdate = false;
                }
            }

            string err = this.SetMemoryAreasForPeriodic();

            if (!string.IsNullOrEmpty(err))
                return err;

            return null;
        }

        /// <summary>
        /// Uses the master's receive limit as the page size and reserves the total piece count on
        /// the device before registering each piece. A failed reservation is reported as a fixed
        /// not-enough-memory error instead of the master's message.
        /// </summary>
        protected string SetMemoryAreasForPeriodic()
        {
            uint maxFrameSize = (uint)this.master.GetMaxReceiveSize(CommFunction.READ_PERIODIC_MULTIVAR);
            this.pages = CreatePages(this.monitorSections, maxFrameSize);
            long totalSections = pages.Sum(p => (long)p.Value.TotalSections);
            string err = this.master.InitMemoryAreasForPeriodic((ushort)totalSections, maxFrameSize);

            if (!string.IsNullOrEmpty(err))
                return CommErr.GetErrDescr(Err.Memory_UnableSetMemoryAreasNotEnoughMemory);

            // Percorre todos os agrupamento de memória
            ushort iSendFrame = 0;
            ushort initialPage = 0;
            uint SendFrameSize = 0;

            // Maxima área possível de ser processada em cada frame
            int MaxSendFrameSize = this.master.GetMaxSendSize(CommFunction.READ_PERIODIC_MULTIVAR);

            // Percorre todos os pages de memória
            var sectionInfoPeriodicFrame = new List<MemorySectionInfo>();

            // Each piece descriptor takes 8 bytes of a send frame. With MaxSendFrameSize 64,
            // pieces 0 to 7 fill the frame; piece 8 would bring it to 72, so the first eight are
            // sent with initialPage 0 and a new frame starts with piece 8 and initialPage 8.
            foreach (var page in pages.Values)
            {
                // Percorre todas as áreas do page de memória
                foreach (var section in page.GetSections())
                {
                    // Se a soma das áreas de leitura de um quadro for maior ultrapassar máximo cria outro quadro
                    if (SendFrameSize + 8 > MaxSendFrameSize)
                    {
                        err = this.master.SetMemoryAreasForPeriodic(initialPage, sectionInfoPeriodicFrame);

                        if (!string.IsNullOrEmpty(err))
                            return err;

                        SendFrameSize = 0;
                        sectionInfoPeriodicFrame = new List<MemorySectionInfo>();
                        sectionInfoPeriodicFrame.Add(section);
                        SendFrameSize += 8;
                        initialPage = iSendFrame;
                        ++iSendFrame;
                    }
                    else
                    {
                        sectionInfoPeriodicFrame.Add(section);

                        // Soma as áreas para gerenciar o máximo do próximo datagrama
                        SendFrameSize += 8;

                        // Incrementa a área atual que retornará na leitura periódica
                        ++iSendFrame;
                    }
                }

                err = this.master.SetMemoryAreasForPeriodic(initialPage, sectionInfoPeriodicFrame);
                if (!string.IsNullOrEmpty(err))
                    return err;
            }

            return null;
        }

        /// <summary>
        /// Packs the sections, in order, into pages of at most maxPageSize bytes, splitting a
        /// section that doesn't fit into pieces. Each piece keeps the section's mask and starts
        /// after the part already placed. pageIndex counts pieces, and the last page is always
        /// added, so empty input yields one empty page.
        /// </summary>
        protected static SortedDictionary<ushort, PageInfo> CreatePages(List<MemorySectionInfo> monitorSections, uint maxPageSize)
        {
            uint requestedSize = 0;
            ushort pageIndex = 0;
            ushort totalPage = 0;
            PageInfo currentPageInfo = new PageInfo(totalPage, pageIndex);
            var pages = new SortedDictionary<ushort, PageInfo>();

            // Preenche o total das areas agrupadas por página de memória
            requestedSize = 0;
            foreach (MemorySectionInfo section in monitorSections)
            {
                // Example with maxPageSize 100 and sections of 60 and 70 bytes: the 60 goes to
                // page 0. For the 70, overloadSize is 30, so a 40-byte piece fills page 0. Page 1
                // then starts at piece 2 with the remaining 30 bytes at the address plus 40,
                // leaving requestedSize at 30.
                if (requestedSize + section.Size > maxPageSize)
                {
                    uint overloadSize = (requestedSize + section.Size) - maxPageSize;
                    // overloadSize equals the whole section only when the page is exactly full;
                    // the page is then closed without adding an empty piece.
                    if (overloadSize != section.Size)
                    {
                        currentPageInfo.AddSection(new MemorySectionInfo(section.Address, section.Size - overloadSize, section.Mask));
                        ++pageIndex;
                    }
                    pages.Add(currentPageInfo.Index, currentPageInfo);
                    ++totalPage;
                    currentPageInfo = new PageInfo(totalPage, pageIndex);

                    // A section longer than a page fills whole pages first.
                    uint offset = section.Size - overloadSize;
                    // Example: a 250-byte section on an empty page with maxPageSize 100 becomes
                    // pieces of 100, 100 and 50 on pages 0, 1 and 2. Because the test is >, a
                    // remainder of exactly maxPageSize stays on the new page as one full piece.
                    while (overloadSize > maxPageSize)
                    {
                        currentPageInfo.AddSection(new MemorySectionInfo(section.Address + offset, maxPageSize, section.Mask));
                        ++pageIndex;
                        pages.Add(currentPageInfo.Index, currentPageInfo);
                        ++totalPage;
                        currentPageInfo = new PageInfo(totalPage, pageIndex);
                        offset += maxPageSize;
                        overloadSize -= maxPageSize;
                    }
                    currentPageInfo.AddSection(new MemorySectionInfo(
                        section.Address + offset, overloadSize, section.Mask));
                    ++pageIndex;
                    requestedSize = overloadSize;
                }
                else
                {
                    currentPageInfo.AddSection(section);
                    ++pageIndex;
                    requestedSize += section.Size;
                }
            }
            pages.Add(currentPageInfo.Index, currentPageInfo);

            return pages;
        }

        /// <summary>
        /// Lê todos os dados de leitura periódica de uma única vez.
        /// </summary>
        private string GetMemoryForPeriodic(out byte[] memory)
        {
            // Each page is fetched by its first piece index and total size, and its reply is cut
            // into pieces in order. Since the pieces of a split section are consecutive, joining
            // them puts the sections' bytes back to back in monitorSections order. Any page error
            // returns at once, leaving memory empty.
            var listBufRx = new List<byte[]>();
            int index = 0;
            int totalSize = 0;
            memory = new byte[0];

            foreach (var page in pages.Values)
            {
                string err = this.master.GetMemoryForPeriodic(page.FirstSectionIndex, page.TotalSize, out byte[] bufRx);

                if (!string.IsNullOrEmpty(err))
                    return err;

                index = 0;
                foreach (var section in page.GetSections())
                {
                    byte[] areaBuffer = new byte[section.Size];
                    Buffer.BlockCopy(bufRx, index, areaBuffer, 0, (int)section.Size);
                    listBufRx.Add(areaBuffer);
                    index += areaBuffer.Length;
                    totalSize += areaBuffer.Length;
                }
            }

            memory = new byte[totalSize];
            index = 0;
            foreach (var section in listBufRx)
            {
                Buffer.BlockCopy(section, 0, memory, index, section.Length);
                index += section.Length;
            }

            return null;
        }

        /// <summary>
        /// Le o memoría da CPU, alimenta os dados lidos em seus respectivos fragmentos de memória e salva no cache.
        /// </summary>
        protected string GetMemoryForPeriodic()
        {
            string err = this.GetMemoryForPeriodic(out byte[] bufRx);

            // Example with sections of 60 and 70 bytes: the first gets bytes 0 to 59 and the
            // second bytes 60 to 129, both stamped with one read time.
            if (string.IsNullOrEmpty(err))
            {
                DateTime readTime = DateTime.Now;
                int index = 0;
                for (int i = 0; i < monitorSections.Count; i++)
                {
                    var section = monitorSections[i];
                    byte[] area = bufRx.Slice(index, (int)section.Size);
                    section.SetValue(area, readTime);
                    index += area.Length;
                }
            }

            return err;
        }

        /// <summary>
        /// Raises OnError only if it has subscribers; otherwise the error is dropped.
        /// </summary>
        protected void SetError(string err)
        {
            if (this.OnError != null)
                this.OnError(this, err);
        }
    }
}
