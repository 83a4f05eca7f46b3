/*
 * Polls market figures for one instrument on a timer from a hidden, always-on-top form and writes
 * them to two text files. On load and on each tick, getdata reads the symbol from the watchlist
 * file and resolves it through DAL to an instrument code. It then reads trade, buy/sell and
 * base-volume figures from three tables, computes percent changes against yesterday's price, and
 * asks the TsePublicV2 service for the order-book levels. The levels go to saf.txt and a
 * comma-separated summary line to info.txt. Each stage has its own try block, so a failing stage
 * leaves its values at "0" and later stages still run.
 */
namespace calnorex
{
    using calnorex.zenvedex;
    using calnorex.tse;
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    public partial class price : Form
    {
        private int mywith = 0;
        private int myheight = 0;

        public price()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Turns a yyyyMMdd date string plus a time string into a Persian-calendar date followed by
        /// the time. A five-digit time has a one-digit hour, so "93015" becomes " 9:30:15"; any
        /// other length except six falls back to midnight. Short or non-numeric input makes the
        /// indexing or the parse throw, which getdata's try block absorbs.
        /// </summary>
        private string milad(string deven, string heven)
        {
            string gregorian = "";
            string time = "";
            // deven is expected as yyyyMMdd. It is rearranged to MM/dd/yyyy, which the
            // Convert.ToDateTime parse below reads with the invariant culture's date order.
            gregorian = deven[4] + deven[5].ToString() + "/" + deven[6] + deven[7].ToString() + "/" + deven[0] + deven[1].ToString() + deven[2].ToString() + deven[3].ToString();
            if (heven.Length == 6)
            {
                time = " " + heven[0] + heven[1].ToString() + ":" + heven[2] + heven[3].ToString() + ":" + heven[4] + heven[5].ToString();
            }
            else
            {
                if (heven.Length == 5)
                {
                    time = " " + heven[0] + ":" + heven[1] + heven[2].ToString() + ":" + heven[3] + heven[4].ToString();
                }
                else
                {
                    time = " 00:00:00";
                }
            }
            gregorian = gregorian + time;
            DateTime date = Convert.ToDateTime(gregorian, CultureInfo.InvariantCulture);
            PersianCalendar calendar = new PersianCalendar();
            int year = calendar.GetYear(date);
            int month = calendar.GetMonth(date);
            int day = calendar.GetDayOfMonth(date);
            // The time text already starts with a space, so three spaces separate date and time.
            // Month and day are not zero-padded, and the time is the input text rather than a
            // converted value.
            return year + "/" + month + "/" + day + "  " + time;
        }

        /// <summary>
        /// Returns true as soon as one process with the given name exists; the loop variable is
        /// never read, only its presence matters. When none exists it exits the application message
        /// loop and returns false.
        /// </summary>
        private bool killprocess(string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                return true;
            }
            Application.Exit();
            return false;
        }

        /// <summary>
        /// The form is hidden at once so it works in the background, and the first fetch runs here
        /// instead of waiting 1500 ms for the first tick.
        /// </summary>
        private void price_Load(object sender, EventArgs e)
        {
            this.Hide();
            this.getdata();
            this.timer1.Start();
        }

        /// <summary>
        /// Returns the whole file in the system default encoding, or "0" when it can't be opened or
        /// read; getdata then uses that "0" as the symbol.
        /// </summary>
        private string readfile(string filename)
        {
            try
            {
                StreamReader reader = new StreamReader(filename, Encoding.Default);
                string str = reader.ReadToEnd();
                reader.Close();
                return str;
            }
            catch (Exception)
            {
                return "0";
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.getdata();
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the seek to the end lands at position
        /// zero and each call replaces the file with one line rather than appending.
        /// </summary>
        private void Writelog(string msg, string filename)
        {
            try
            {
                FileStream stream = new FileStream(filename + ".txt", FileMode.Create, FileAccess.Write);
                StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
                writer.BaseStream.Seek(0L, SeekOrigin.End);
                writer.WriteLine(msg);
                writer.Flush();
                writer.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Doubles single quotes so the instrument code can sit inside a quoted SQL literal; null
        /// becomes an empty string.
        /// </summary>
        private string sqltext(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        private void getdata()
        {
            string researchcode = "";
            DAL dal = new DAL();
            DataSet set = new DataSet();
            string closingprice = "0";
            string volume = "0";
            string yesterdayprice = "0";
            string lastprice = "0";
            string tradedate = "0";
            string volumeagain = "0";
            string basevolume = "0";
            string buynvolume = "0";
            string buyivolume = "0";
            string sellnvolume = "0";
            string sellivolume = "0";
            string pricemin = "0";
            string pricemax = "0";
            // The timer is paused for the whole fetch so the 1500 ms interval counts from the end
            // of one run; every stage below catches its own exceptions, so control reaches the
            // restart at the end.
            this.timer1.Stop();
            string symbol = "";
            string baseprice = "";
            try
            {
                this.Text = "";
                DateTime lastWriteTime = File.GetLastWriteTime(".\\\\soft\\\\watchlist.txt");
                symbol = this.readfile(".\\soft\\watchlist.txt");
                researchcode = dal.querycode(symbol, "DB_PASSWORD_PLACEHOLDER");
                // Only the first row is read; if the code matches nothing, the Rows[0] access
                // throws and every field from this query keeps its "0" default. QTotTran5J is
                // selected twice and fills both volume and volumeagain.
                set = dal.Queryuser("select top 1 LVal18AFC,PClosing,QTotTran5J,PriceYesterday,PDrCotVal,[DEven],QTotTran5J,HEven,PriceMin,PriceMax from tradelastday where Inscode='" + this.sqltext(researchcode) + "' order by [Inscode] desc", "DB_PASSWORD_PLACEHOLDER");
                closingprice = set.Tables[0].Rows[0]["PClosing"].ToString();
                // Only the closing price is rounded to a whole number, so 1234.6 becomes "1235";
                // the other prices stay as the database text.
                closingprice = Math.Round(Convert.ToDouble(closingprice)).ToString();
                volume = set.Tables[0].Rows[0]["QTotTran5J"].ToString();
                yesterdayprice = set.Tables[0].Rows[0]["PriceYesterday"].ToString();
                lastprice = set.Tables[0].Rows[0]["PDrCotVal"].ToString();
                tradedate = this.milad(set.Tables[0].Rows[0]["DEven"].ToString(), set.Tables[0].Rows[0]["Heven"].ToString());
                volumeagain = set.Tables[0].Rows[0]["QTotTran5J"].ToString();
                pricemin = set.Tables[0].Rows[0]["PriceMin"].ToString();
                pricemax = set.Tables[0].Rows[0]["PriceMax"].ToString();
                set.Clear();
            }
            catch (Exception)
            {
            }
            try
            {
                set = dal.Queryuser("select top 1 buy_counti,buy_countn,buy_i_volume,buy_n_volume,sell_counti,sell_countn,sell_i_volume,sell_n_volume from buysellnamad where inscode='" + this.sqltext(researchcode) + "' ", "DB_PASSWORD_PLACEHOLDER");
                buynvolume = set.Tables[0].Rows[0]["buy_n_volume"].ToString();
                sellnvolume = set.Tables[0].Rows[0]["sell_n_volume"].ToString();
                buyivolume = set.Tables[0].Rows[0]["buy_i_volume"].ToString();
                sellivolume = set.Tables[0].Rows[0]["sell_i_volume"].ToString();
            }
            catch (Exception)
            {
            }
            try
            {
                set.Clear();
                try
                {
                    set = dal.Queryuser("select  BaseVol,PSaiSMinOkValMdv,PSaiSMaxOkValMdv,lval30 from infonamad where inscode='" + this.sqltext(researchcode) + "' ", "DB_PASSWORD_PLACEHOLDER");
                    basevolume = set.Tables[0].Rows[0]["BaseVol"].ToString();
                }
                catch (Exception)
                {
                }
                set.Clear();
                // Yesterday's price is the base for both percent changes, and this line runs even
                // when the base-volume query fails, because that query has its own inner try.
                baseprice = yesterdayprice;
            }
            catch (Exception)
            {
            }
            double closingpercent = 0.0;
            double lastpercent = 0.0;
            try
            {
                lastpercent = ((Convert.ToDouble(lastprice) / Convert.ToDouble(baseprice)) - 1.0) * 100.0;
                lastpercent = Math.Round(lastpercent, 2);
                closingpercent = ((Convert.ToDouble(closingprice) / Convert.ToDouble(baseprice)) - 1.0) * 100.0;
                closingpercent = Math.Round(closingpercent, 2);
            }
            catch (Exception)
            {
            }
            try
            {
                set.Clear();
                TsePublicV2 service = new TsePublicV2();
                // The instrument code must parse as a 64-bit integer; if it is empty or not
                // numeric this throws and neither file is written on this run.
                DataSet limitset = service.BestLimitOneIns("TSE_USERNAME_PLACEHOLDER", "TSE_PASSWORD_PLACEHOLDER", Convert.ToInt64(researchcode));
                string bestlimits = "";
                // Each order-book row adds six comma-terminated values, the three MeDem columns
                // then the three MeOf columns, so n rows give 6n fields on one line.
                for (int i = 0; i < limitset.Tables[0].Rows.Count; i++)
                {
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["ZOrdMeDem"].ToString() + ",";
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["QTitMeDem"].ToString() + ",";
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["PMeDem"].ToString() + ",";
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["ZOrdMeOf"].ToString() + ",";
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["QTitMeOf"].ToString() + ",";
                    bestlimits = bestlimits + limitset.Tables[0].Rows[i]["PMeOf"].ToString() + ",";
                }
                this.Writelog(bestlimits, "saf");
                limitset.Clear();
                // The line holds sixteen fields in fixed order: the seventh repeats the third, and
                // the last two are the last-price and closing-price percents.
                this.Writelog(symbol + "," + closingprice + "," + volume + "," + baseprice + "," + lastprice + "," + tradedate + "," + volumeagain + "," + buynvolume + "," + sellnvolume + "," + buyivolume + "," + sellivolume + "," + basevolume + "," + pricemin + "," + pricemax + "," + lastpercent.ToString() + "," + closingpercent.ToString(), "info");
            }
            catch (Exception)
            {
            }
            this.timer1.Start();
        }
    }
}
