using ObvaVex.Communication.CommMasterTypes;
using ObvaVex.Components.Entities;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Monitoramento cíclico de áreas de memória.
    /// </summary>
    public class CommMemory : DisposableEntity
    {
        #region Events

        /// <summary>
        /// Evento para conclusão da primeira leitura de todas as áreas de memória.
        /// </summary>
        public event EventHandler FirstMonitoringCompleted
        {
            add
            {
                this.firstMonitoring = true;
                this.firstMonitoringCompleted += value;
            }
            remove { this.firstMonitoringCompleted -= value; }
        }
        private event EventHandler firstMonitoringCompleted;

        /// <summary>
        /// Evento para notificar mudança de status de escrita.
        /// </summary>
        public event EventHandler<bool> WriteStatusChanged;

        /// <summary>
        /// Área de memória para efetuar um determinado SOE/Evento.
        /// </summary>
        protected class CompositeSectionInfo : MemorySectionInfo
        {
            /// <summary>
            /// Valores contidos associados com a área de memória.
            /// </summary>
            public override byte[] Data
            {
                get
                {
                    byte[] data = new byte[this.Size];

                    foreach (var section in this.sections)
                        if (section.Data != null)
                        {
                            uint index = section.Address - this.Address;
                            if (section.HasMask)
                                data[index] = BytesUtils.SetBits(data[index], section.Data[0], section.Mask);
                            else
                                Buffer.BlockCopy(section.Data, 0, data, (int)index, (int)section.Size);
                        }
                    return data;
                }
            }

            /// <summary>
            /// Indica se a instância contém sessões adjacentes internamente.
            /// </summary>
            public bool HasSections
            {
                get { return this.sections.Count > 0; }
            }

            /// <summary>
            /// Sessões internas que compõe essa instância.
            /// </summary>
            public IEnumerable<MemorySectionInfo> Sections
            {
                get { return this.sections.ToArray(); }
            }

            /// <summary>
            /// Fragmentos de memória que serão concatenadas com sessões adjacentes internamente.
            /// </summary>
            private readonly List<MemorySectionInfo> sections = new List<MemorySectionInfo>();

            /// <summary>
            /// Inicialização da área de memória.
            /// </summary>
            public CompositeSectionInfo(MemorySectionInfo section)
                : base(section.Address, section.Size, section.Mask)
            {
                this.sections.Add(section);
            }

            /// <summary>
            /// Inicializa uma coleção dos fragmentos de memória.
            /// </summary>
            public CompositeSectionInfo(IList<MemorySectionInfo> sections)
                : base(0, 0, 0xFF)
            {
                this.AddSections(sections);
            }

            /// <summary>
            /// Adiciona uma sessão interna que compõe essa instância.
            /// </summary>
            public void AddSection(MemorySectionInfo section)
            {
                this.sections.Add(section);
                this.sections.Sort();

                if (section.Address < this.Address
                    || section.Address + section.Size > this.Address + this.Size
                    || section.Mask != this.Mask)
                    this.UpdateInfo();
            }

            /// <summary>
            /// Adiciona fragmentos contínuos que componem essa instância.
            /// </summary>
            public void AddSections(IEnumerable<MemorySectionInfo> sections)
            {
                this.sections.AddRange(sections);
                this.sections.Sort();
                this.UpdateInfo();
            }

            /// <summary>
            /// Clona os dados essa instância.
            /// </summary>
            public CompositeSectionInfo Clone()
            {
                return new CompositeSectionInfo(this.sections);
            }

            /// <summary>
            /// Verifica se uma determinada sessão está contida dentro dessa instância.
            /// </summary>
            public bool ContainsSection(MemorySectionInfo section)
            {
                for (int i = 0; i < this.sections.Count; i++)
                {
                    if (ReferenceEquals(this.sections[i], section))
                        return true;
                    if (this.sections[i].Address > section.Address)
                        break;
                }
                return false;
            }

            /// <summary>
            /// Remove uma sessão e verifica se outras sessões devem ser apartadas.
            /// Remoção de Secções que não estejam contidos nessa instância.
            /// </summary>
            public bool RemoveSectionAndSplit(MemorySectionInfo oldSection, out IList<MemorySectionInfo> beyondSections)
            {
                int i = 0;
                uint address = 0;
                beyondSections = null;

                for (; i < this.sections.Count; i++)
                {
                    var section = this.sections[i];

                    if (ReferenceEquals(section, oldSection))
                    {
                        this.sections.RemoveAt(i);
                        break;
                    }
                    if (address < section.Address + section.Size)
                        address = section.Address + section.Size;
                }

                if (address != 0 && this.sections.Count > i && this.sections[i].Address > address + CommMemory.MAX_SECTION_HOLE)
                {
                    beyondSections = this.sections.GetRange(i, this.sections.Count - i);
                    this.sections.RemoveRange(i, this.sections.Count - i);
                }

                this.UpdateInfo();
                return beyondSections != null;
            }

            /// <summary>
            /// Altera os valores dos dados contidos nessa área e internamente e invoca o evento DataChanged.
            /// </summary>
            public override void SetValue(byte[] data, DateTime time)
            {
                foreach (var section in this.Sections)
                {
                    uint index = section.Address - this.Address;

                    if (section.Size == 1)
                    {
                        var b = (byte)(data[index] & section.Mask);
                        section.SetValue(new byte[] { b }, time);
                    }
                    else
                    {
                        byte[] sectionData = data.Slice((int)index, (int)section.Size);
                        section.SetValue(sectionData, time);
                    }
                }

                this.Time = time;
                this.OnDataChanged(this.Address, data, time);
            }

            /// <summary>
            /// Determina Address, Size e Mask dessa instância de área de memória.
            /// </summary>
            private void UpdateInfo()
            {
                if (this.sections.Count == 0)
                {
                    this.Address = 0;
                    this.Size = 0;
                    this.Mask = 0xFF;
                    return;
                }

                uint maxAddress = 0;
                byte mask = 0;
                foreach (var section in this.sections)
                {
                    uint sectionAddress = section.Address + section.Size;
                    if (maxAddress < sectionAddress)
                        maxAddress = sectionAddress;
                    if (mask != 0xFF)
                        mask |= section.Mask;
                }

                this.Address = this.sections[0].Address;
                this.Size = maxAddress - this.Address;
                this.Mask = mask;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Inicialização padrão.
        /// </summary>
        public CommMemory(ICommMaster master)
        {
            this.master = master;
        }

        /// <summary>
        /// Descartar os objetos e conexões e threads do sistema.
        /// </summary>
        protected override void OnDispose()
        {
            StopMonitoring();
            base.OnDispose();
        }

        /// <summary>
        /// Habilitar monitoramento das áreas de memória solicitadas periodicamente.
        /// </summary>
        public void ActiveMonitoring()
        {
            StartMonitoring();
        }

        /// <summary>
        /// Desabilitar monitoramento das áreas de memória solicitadas periodicamente.
        /// </summary>
        public void DeactiveMonitoring()
        {
            StopMonitoring();
        }

        /// <summary>
        /// Cadastra uma área de leitura com periodicidade.
        /// </summary>
        public void AddReadSection(MemorySectionInfo section)
        {
            lock (this.readSections)
            {
                CommMemory.AddSection(this.readSections, section, false, this.maxHole);
                this.monitorUpdate = true;
            }
        }

        /// <summary>
        /// Cadastra uma área de memória para conter dados passados para a escrita.
        /// </summary>
        public void AddWriteSection(MemorySectionInfo section)
        {
            lock (this.writeSections)
            {
                CommMemory.AddSection(this.writeSections, section, true, 0);
                if (this.writingStatus == false)
                {
                    this.writingStatus = true;
                    if (this.WriteStatusChanged != null)
                        this.WriteStatusChanged(this, this.writingStatus);
                }
            }
        }

        /// <summary>
        /// Limpa as áreas de leitura com periodicidade.
        /// </summary>
        public void ClearReadSections()
        {
            lock (this.readSections)
            {
                this.readSections.Clear();
                this.monitorUpdate = true;
            }
        }

        /// <summary>
        /// Verifica se a área de memória faz parte das leituras periódicas.
        /// </summary>
        public bool ContainsReadSection(MemorySectionInfo section)
        {
            lock (this.readSections)
            {
                return CommMemory.ContainsSection(this.readSections, section);
            }
        }

        /// <summary>
        /// Lê o valor de uma área de memória.
        /// </summary>
        public bool ReadSection(MemorySectionInfo section)
        {
            string error = this.master.GetMemory(section.Address, section.Size, out byte[] bufRx);
            if (!string.IsNullOrEmpty(error))
                return false;

            section.SetValue(bufRx, DateTime.Now);
            return true;
        }

        /// <summary>
        /// Lê o valor de todas áreas de memória.
        /// </summary>
        public bool ReadSections()
        {
            MemorySectionInfo[] sections;
            lock (this.readSections)
                sections = this.readSections.ToArray();
            return this.ReadSections(sections);
        }

        /// <summary>
        /// Lê o valor de todas áreas de memória especificadas.
        /// </summary>
        public bool ReadSections(IEnumerable<MemorySectionInfo> sections)
        {
            foreach (var section in sections)
                if (!this.ReadSection(section))
                    return false;
            return true;
        }

        /// <summary>
        /// Modifica os dados de uma área de memória conforme mascara passada no parâmetro.
        /// </summary>
        public bool WriteSection(MemorySectionInfo section)
        {
            try
            {
                if (this.writingStatus == false)
                {
                    this.writingStatus = true;
                    if (this.WriteStatusChanged != null)
                        this.WriteStatusChanged(this, this.writingStatus);
                }

                if (section.HasMask)
                {
                    var sections = new List<MemorySectionInfo> { section };
                    return string.IsNullOrEmpty(this.master.SetMemoryBitMulti(sections));
                }
                else
                {
                    return string.IsNullOrEmpty(this.master.SetMemory(section.Address, section.Size, section.Data));
                }
            }
            finally
            {
                if (this.writingStatus == true && (this.writeSections == null ||
                                                   this.writeSections.Count == 0))
                {
                    this.writingStatus = false;
                    if (this.WriteStatusChanged != null)
                        this.WriteStatusChanged(this, this.writingStatus);
                }
            }
        }

        /// <summary>
        /// Remove uma área de leitura com periodicidade.
        /// </summary>
        public void RemoveReadSection(MemorySectionInfo section)
        {
            lock (this.readSections)
            {
                CommMemory.RemoveSection(this.readSections, section);
                this.monitorUpdate = true;
            }
        }

        /// <summary>
        /// Aguarda a conclusão da inicialização do monitoramento.
        /// </summary>
        public void WaitInitializationCompleted(int timeout = Timeout.Infinite)
        {
            this.initializationCompletedEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Escreve os dados pendentes das áreas de memória de escrita.
        /// </summary>
        public string WriteSections()
        {
            try
            {
                if (this.writeSections == null || this.writeSections.Count == 0)
                    return null;

                List<CommMemory.CompositeSectionInfo> writeSectionsCopy;
                lock (this.writeSections)
                {
                    writeSectionsCopy = new List<CommMemory.CompositeSectionInfo>(this.writeSections);
                    this.writeSections.Clear();
                }

                var nonMaskedSections = new List<MemorySectionInfo>();
                var maskedSections = new List<MemorySectionInfo>();
                foreach (var section in writeSectionsCopy)
                {
                    if (section.HasMask)
                        maskedSections.Add(section);
                    else
                        nonMaskedSections.Add(section);
                }

                // Escreve primeiro as áreas de memória não mascaradas.
                string error = this.master.SetMemoryMulti(nonMaskedSections);

                // Se não houve erro, escrever as mascaradas.
                if (string.IsNullOrEmpty(error))
                    error = this.master.SetMemoryBitMulti(maskedSections);

                return error;
            }
            finally
            {
                if (this.writingStatus == true && (this.writeSections == null ||
                                                   this.writeSections.Count == 0))
                {
                    this.writingStatus = false;
                    if (this.WriteStatusChanged != null)
                        this.WriteStatusChanged(this, this.writingStatus);
                }
            }
        }

        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// Adiciona uma sessão na lista de áreas de memória, concatenando com áreas próximas.
        /// </summary>
        protected static void AddSection(List<CommMemory.CompositeSectionInfo> sections,
                                                MemorySectionInfo newSection,
                                                bool checkCompatibilityBitByte = false,
                                                uint maxHole = CommMemory.MAX_SECTION_HOLE)
        {
            bool done = false;
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];

                if (newSection.Address <= section.Address + section.Size + maxHole
                    && (!checkCompatibilityBitByte ||
                         (section.HasMask == newSection.HasMask
                            && (!section.HasMask || section.Address == newSection.Address))))
                {
                    if (newSection.Address < section.Address)
                    {
                        if (newSection.Address + newSection.Size + maxHole > section.Address)
                            section.AddSection(newSection);
                        else
                            sections.Insert(i, new CompositeSectionInfo(newSection));
                    }
                    else
                    {
                        if (newSection.Address + newSection.Size <= section.Address + section.Size)
                            section.AddSection(newSection);
                        else
                        {
                            section.AddSection(newSection);
                            int j = i + 1;
                            CommMemory.CompositeSectionInfo nextSection = null;
                            for (; j < sections.Count; j++)
                            {
                                if (!sections[j].HasMask)
                                {
                                    nextSection = sections[j];
                                    break;
                                }
                            }
                            if (nextSection != null && newSection.Address + newSection.Size + maxHole > nextSection.Address)
                            {
                                section.AddSections(nextSection.Sections);
                                sections.RemoveAt(j);
                            }
                        }
                    }
                    done = true;
                    break;
                }
            }
            if (!done)
                sections.Add(new CommMemory.CompositeSectionInfo(newSection));
        }

        /// <summary>
        /// Verifica se uma determinada sessão está contida dentro dessa lista de áreas de memória.
        /// </summary>
        private static bool ContainsSection(List<CommMemory.CompositeSectionInfo> sections, MemorySectionInfo curSection)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                if (curSection.Address < section.Address)
                    break;
                if (curSection.Address >= section.Address
                    && curSection.Address + curSection.Size <= section.Address + section.Size)
                    return section.ContainsSection(curSection);
            }
            return false;
        }

        /// <summary>
        /// Remove internamente o fragmento de memória que não precisa mais ser monitorada.
        /// </summary>
        private static void RemoveSection(List<CommMemory.CompositeSectionInfo> sections, MemorySectionInfo oldSection, uint maxHole = 0)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];

                if (oldSection.Address < section.Address && oldSection.Address + oldSection.Size < section.Address)
                    break;
                if (oldSection.Address >= section.Address
                    && oldSection.Address < section.Address + section.Size)
                {
                    if (section.RemoveSectionAndSplit(oldSection, out IList<MemorySectionInfo> beyondSections))
                        sections.Insert(i + 1, new CommMemory.CompositeSectionInfo(beyondSections));

                    if (!section.HasSections)
                        sections.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Faz a atualização da data, hora de um determiado fragmento e atualiza o valor respectivo de cada área interna de memória.
        /// </summary>
        private static void UpdateSection(List<CommMemory.CompositeSectionInfo> sections, MemorySectionInfo section, DateTime time)
        {
            for (int i = 0; i < sections.Count; i++)
            {
                var sec = sections[i];

                if (section.Address < sec.Address && section.Address + section.Size < sec.Address)
                    break;
                if (section.Address >= sec.Address
                    && section.Address < sec.Address + sec.Size)
                {
                    var data = sec.Data;
                    uint index = section.Address - sec.Address;

                    if (section.HasMask)
                        data[index] = BytesUtils.SetBits(data[index], section.Data[0], section.Mask);
                    else
                    {
                        long size = Math.Min(sec.Address + sec.Size - section.Address, section.Data.Length);
                        Buffer.BlockCopy(section.Data, 0, data, (int)index, (int)size);
                    }
                    sec.SetValue(data, time);
                }
            }
        }

        /// <summary>
        /// Thread para monitoramento periódico das áreas de memória.
        /// </summary>
        protected virtual void DoMonitoring()
        {
            CancellationToken token = this.cTokenDoMonitoring.Token;
            this.initializationCompletedEvent.Set();
            while (!token.IsCancellationRequested)
            {
                lock (this.monitorSections)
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

                    // Leitura de áreas da CPU
                    if (this.monitorSections.Count > 0)
                    {
                        string error = this.master.GetMemoryMulti(this.monitorSections, out List<byte[]> data);

                        DateTime readTime = DateTime.Now;
                        if (string.IsNullOrEmpty(error))
                            for (int i = 0; i < monitorSections.Count; i++)
                                monitorSections[i].SetValue(data[i], readTime);
                    }
                }

                this.OnFirstMonitoringCompleted();

                TaskUtils.Delay(CommMemory.MONITORING_INTERVAL, token);
            }
        }

        /// <summary>
        /// Função para invocar a primeira leitura das áreas de memória.
        /// </summary>
        private bool StartMonitoring()
        {
            lock (SyncRoot)
            {
                if (this.monitorTask == null)
                {
                    this.initializationCompletedEvent.Reset();
                    this.cTokenDoMonitoring = new CancellationTokenSource();
                    this.monitorTask = TaskUtils.DoAction(DoMonitoring, this.cTokenDoMonitoring.Token, GetType().Name);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Para o thread do monitoramento periódico.
        /// </summary>
        private void StopMonitoring()
        {
            lock (this.SyncRoot)
            {
                this.cTokenDoMonitoring?.Cancel();
                this.monitorTask = null;
            }
        }

        /// <summary>
        /// Invoca o evento de final da primeira leitura.
        /// </summary>
        protected void OnFirstMonitoringCompleted()
        {
            if (!this.firstMonitoring)
                return;
            this.firstMonitoring = false;

            if (this.firstMonitoringCompleted != null)
                this.firstMonitoringCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Indica se a primeira leitura das áreas de memória ainda deve ser notificada.
        /// </summary>
        private bool firstMonitoring = false;

        /// <summary>
        /// Áreas de memória lidas periodicamente.
        /// </summary>
        protected readonly List<CommMemory.CompositeSectionInfo> readSections = new List<CommMemory.CompositeSectionInfo>();
        /// <summary>
        /// Área de memória que contém os dados a serem escritos.
        /// </summary>
        protected readonly List<CommMemory.CompositeSectionInfo> writeSections = new List<CommMemory.CompositeSectionInfo>();
        /// <summary>
        /// Status dos dados em processo de escrita pendentes.
        /// </summary>
        private bool writingStatus = false;
        /// <summary>
        /// Intervalo de 500ms entre cada atualização das áreas de memória.
        /// </summary>
        private const int MONITORING_INTERVAL = 500;
        /// <summary>
        /// Cancelamento da thread que executa a leitura das áreas de memória.
        /// </summary>
        private CancellationTokenSource cTokenDoMonitoring;
        /// <summary>
        /// Áreas de memória a serem monitoradas.
        /// </summary>
        protected readonly List<MemorySectionInfo> monitorSections = new List<MemorySectionInfo>();
        /// <summary>
        /// Espaço vazio máximo permitido entre duas áreas para fazer a concatenação.
        /// </summary>
        protected uint maxHole = CommMemory.MAX_SECTION_HOLE;
        private const int MAX_SECTION_HOLE = 8;
        /// <summary>
        /// Dispositivo de conexão mestre.
        /// </summary>
        protected ICommMaster master;
        /// <summary>
        /// Thread do monitoramento periódico.
        /// </summary>
        protected Task monitorTask;
        /// <summary>
        /// Indica se o cache de áreas monitoradas precisa ser atualizada.
        /// </summary>
        protected bool monitorUpdate;
        /// <summary>
        /// Objeto de sincronização para aguardar o término da inicialização.
        /// </summary>
        protected EventWaitHandle initializationCompletedEvent = new ManualResetEvent(false);

        #endregion
    }
}
