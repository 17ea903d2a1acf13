// Stand-in for the estimating program's COM server (ReviServerN.ApplicationClass): not the program.
// Each method reads the exchange file that the add-in wrote and, where the program answers with data,
// rewrites it in the layout that the add-in reads back, computed from that input.
// It is the program without its serial and hardware key: the six calls that need them always answer 3.
// The links that a person would pick in the program's window are read from the file named by the
// environment variable REVISERVER_SCELTA.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

namespace ReviServerN
{
    public class ApplicationClass
    {
        /// <summary>Answer of the calls that need the serial and the hardware key, which this program lacks.</summary>
        private const uint NonAbilitato = 3;

        public void ExportQS(string fileName, ref uint result) { result = NonAbilitato; }
        public void ImportQS(string fileName, ref uint result) { result = NonAbilitato; }
        public void GeneraCap(string fileName, ref uint result) { result = NonAbilitato; }
        public void GeneraCmpCnt(string fileName, ref uint result) { result = NonAbilitato; }
        public void GeneraMan(string fileName, ref uint result) { result = NonAbilitato; }
        public void GeneraSic(string fileName, ref uint result) { result = NonAbilitato; }

        /// <summary>
        /// Gives the chosen link text to each element written by the add-in: to its type where it has
        /// one, else to the element itself. Answers 0 when nothing was chosen.
        /// </summary>
        public void AssignDataToElems(string fileName, ref uint result)
        {
            string scelta = Environment.GetEnvironmentVariable("REVISERVER_SCELTA");
            if (string.IsNullOrEmpty(scelta) || !File.Exists(scelta))
            {
                result = 0;
                return;
            }
            string testo = File.ReadAllText(scelta, Encoding.UTF8).TrimEnd('\r', '\n');

            Queue<string> righe = new Queue<string>(File.ReadAllLines(fileName, Encoding.Default));
            SaltaLista(righe, 4); // livelli: id, nome, quote
            SaltaLista(righe, 2); // fasi: id, nome
            StringBuilder risposta = new StringBuilder();
            while (righe.Count > 0 && righe.Dequeue() == "1")
            {
                string uniqueId = righe.Dequeue();
                Salta(righe, 2); // nome, famiglia
                SaltaLista(righe, 2); // categorie
                Salta(righe, 3); // livello, fasi
                SaltaLista(righe, 2); // parametri
                Salta(righe, 4); // dati istanza
                string uniqueIdTipo = righe.Dequeue();
                Salta(righe, 5); // nome tipo, dati tipo

                risposta.AppendLine("1");
                risposta.AppendLine(string.IsNullOrEmpty(uniqueIdTipo) ? uniqueId : uniqueIdTipo);
                risposta.AppendLine(testo);
                risposta.AppendLine("");
                risposta.AppendLine("");
            }
            risposta.AppendLine("0");
            File.WriteAllText(fileName, risposta.ToString(), Encoding.Default);
            result = 1;
        }

        /// <summary>
        /// Computes the amount of each element from the articles of its type and of its own: unit price
        /// times quantity, summed.
        /// </summary>
        public void RicalcolaElementi(string fileName, ref uint result)
        {
            Queue<string> righe = new Queue<string>(File.ReadAllLines(fileName, Encoding.Default));
            StringBuilder risposta = new StringBuilder();
            while (righe.Count > 0 && righe.Dequeue() == "1")
            {
                string uniqueIdTipo = righe.Dequeue();
                string artsTipo = righe.Dequeue();
                string uniqueId = righe.Dequeue();
                string artsElem = righe.Dequeue();
                int nArticoli = 0;
                double importo = Importo(artsTipo, ref nArticoli) + Importo(artsElem, ref nArticoli);

                risposta.AppendLine("1");
                risposta.AppendLine(uniqueIdTipo);
                risposta.AppendLine(nArticoli.ToString(CultureInfo.InvariantCulture));
                risposta.AppendLine(uniqueId);
                risposta.AppendLine(importo.ToString(CultureInfo.InvariantCulture));
            }
            risposta.AppendLine("0");
            File.WriteAllText(fileName, risposta.ToString(), Encoding.Default);
            result = 1;
        }

        private static void Salta(Queue<string> righe, int n)
        {
            for (int i = 0; i < n; i++)
                righe.Dequeue();
        }

        /// <summary>Skips a list of records, each "1" and n lines, ended by another line.</summary>
        private static void SaltaLista(Queue<string> righe, int n)
        {
            while (righe.Dequeue() == "1")
                Salta(righe, n);
        }

        /// <summary>
        /// Sums the articles of a link text: sections "[version!tag!inherit!records", records split by
        /// '§', fields by '|'; only the articles' sections ("A") count.
        /// </summary>
        private static double Importo(string arts, ref int nArticoli)
        {
            double totale = 0;
            foreach (string sezione in (arts ?? "").Split('['))
            {
                string[] parti = sezione.Split('!');
                if (parti.Length < 4 || parti[1] != "A")
                    continue;
                foreach (string record in parti[3].Split('§'))
                {
                    string[] campi = record.Split('|');
                    if (campi.Length < 8)
                        continue;
                    nArticoli++;
                    double? quantita = Valuta(campi[7]);
                    if (quantita == null)
                    {
                        for (int i = 4; i <= 6; i++)
                        {
                            double? misura = Valuta(campi[i]);
                            if (misura != null)
                                quantita = (quantita ?? 1) * misura;
                        }
                    }
                    totale += (Valuta(campi[3]) ?? 0) * (quantita ?? 1);
                }
            }
            return totale;
        }

        /// <summary>
        /// Value of a formula, with the element's values already put in and a comma written as "\d";
        /// null when none is given, 0 when it does not evaluate.
        /// </summary>
        private static double? Valuta(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
                return null;
            try
            {
                using (DataTable dt = new DataTable())
                {
                    dt.Locale = CultureInfo.InvariantCulture;
                    return Convert.ToDouble(dt.Compute(formula.Replace("\\d", "."), ""), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
