/*
 * Stores a per-company JSON document tied to a custom form. It keeps the raw string in Context and
 * a parsed JObject in JsonContext. Setting Context re-parses it, DeserializeJson writes the
 * JObject back through that setter, and Save parses once more before storing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixnovik.Serializers.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Databases.Models
{
    public class CompanyContext : AccountRelatedModel
    {
        private string context;

        protected override String RemoteAppName
        {
            get { return "crm"; }
        }

        /// <summary>
        /// Every assignment re-parses, so JsonContext follows the string; malformed JSON or a
        /// non-object value makes JObject.Parse throw from inside the setter.
        /// </summary>
        [JsonConverter(typeof(JsonValueConverter), "WriteDefaultObject")]
        public string Context
        {
            get
            {
                return context;
            }
            set
            {
                context = value;
                this.ParseJson();
            }
        }

        /// <summary>
        /// Not stored; it is rebuilt from Context on every assignment and on Save.
        /// </summary>
        [Ignore, JsonIgnore]
        public JObject JsonContext { get; set; }

        [JsonProperty("form")]
        public int? GlobalFormId { get; set; }

        [ForeignKey(typeof(CustomForm))]
        public int? FormId { get; set; }

        [ManyToOne(nameof(FormId)), JsonIgnore]
        public CustomForm Form { get; set; }

        [JsonProperty("company")]
        public int? GlobalCompanyId { get; set; }

        [ForeignKey(typeof(Company))]
        public int? CompanyId { get; set; }

        [ManyToOne(nameof(CompanyId)), JsonIgnore]
        public Company Company { get; set; }

        public CompanyContext ()
            : base()
        {
        }
        
        public async override Task Save(bool sync=true, bool syncCreate=false)
        {
            this.ParseJson();
            await base.Save(sync, syncCreate);
        }

        /// <summary>
        /// Edits made to JsonContext reach the stored string only through this call; a null
        /// JsonContext leaves Context as it is.
        /// </summary>
        public void DeserializeJson()
        {
            if(this.JsonContext != null)
            {
                this.Context = this.JsonContext.ToString();
            }
        }

        public void ParseJson()
        {
            // Null or empty text clears the parsed object instead of failing.
            if (string.IsNullOrEmpty(this.Context))
            {
                this.JsonContext = null;
                return;
            }

            this.JsonContext = JObject.Parse(this.Context);
        }

        public static async Task<CompanyContext> GetContext(Company company, CustomForm form)
        {
            if (company == null)
            {
                throw new System.ArgumentNullException("company");
            }
            if (form == null)
            {
                throw new System.ArgumentNullException("form");
            }
            // An Id below 1 marks a form that has not yet been saved locally.
            if (form.Id < 1)
            {
                throw new System.ArgumentException("CustomForm.Id should be greater than 0", "form");
            }
            using (var conn = IxnovikDatabase.GetAsyncConnection())
            {

                // Returns the first live context for this company and form, or null when there is
                // none.
                return await conn.Table<CompanyContext>()
                    .Where(item => item.FormId == form.Id && item.WasDeleted == false && item.CompanyId == company.Id)
                    .FirstOrDefaultAsync();
            }
        }
    }
}
