namespace LanleVan.ProjectInfo.Ui
{
    /// <summary>
    /// The window's wording, kept in one place.
    /// </summary>
    public static class Texts
    {
        public const string WindowTitle = "اطلاعات پروژه";

        /// <summary>
        /// The question and the three labels below it form one dialog: save, don't save, and go
        /// back.
        /// </summary>
        public const string SaveChangesQuestion = "اطلاعات در پنجره جاری تغییر کرده است. آیا مایل به ذخیره هستید؟";
        public const string SaveChangesYes = "ذخیره";
        public const string SaveChangesNo = "ذخیره نکن";
        public const string SaveChangesStay = "بازگشت";

        public const string NoModel = "مدل ایتبس در دسترس نیست؛ مدل را باز کنید و دوباره امتحان کنید.";
        public const string NotLoaded = "اطلاعات پروژه خوانده نشد.";
        public const string SaveFailed = "اطلاعات پروژه ذخیره نشد.";
        public const string NotYetHere = "این کار هنوز در پنجره جدید فعال نیست؛ از «پنجره کلاسیک» استفاده کنید.";

        public const string PeriodSaveFirst =
            "برای خواندن دوره تناوب تحلیلی، اطلاعات پروژه باید ذخیره شود. ذخیره شود؟";
        public const string PeriodAlreadyOpen = "پنجره دوره تناوب تحلیلی پشت همین پنجره باز است.";
        public const string DesignCodeNotFound = "آیین\u200Cنامه طراحی تعیین\u200Cشده در ایتبس پیدا نشد.";

        public const string CheckFloorsAndPenthouses = "لطفا تعداد طبقات و تعداد خرپشته را کنترل نمایید";
        public const string PenthousesNotBelowFloors = "تعداد خرپشته\u200Cها برابر یا بیشتر از تعداد طبقات مدل است.";
        public const string StructureTypeUnknown = "نوع اسکلت از تیرها و ستون\u200Cهای مدل تشخیص داده نشد؛ آن را انتخاب کنید.";

        // the map grid's note about its design code
        public const string MapForEd5 = "نقشه برای پروژه ویرایش 5 است؛ در ویرایش 4 نسبت A از جدول شهرها انتخاب می\u200Cشود.";
        public const string ReloadTitle = "فراخوانی مجدد کل اطلاعات پروژه";
        /// <summary>
        /// The embedded \n splits the message into two lines when it is shown.
        /// </summary>
        public const string ReloadQuestion =
            "آیا مایل به فراخوانی کامل اطلاعات پروژه از فایل جاری هستید؟\nاطلاعات در این فرم جایگزین خواهند شد.";
        public const string ImportDone = "اطلاعات خوانده شد. برای ثبت آن در مدل، «ذخیره» را بزنید.";
        /// <summary>
        /// Like ExportFailed and ImageFailed, this ends in a colon and space so that text appended
        /// after it reads as the cause.
        /// </summary>
        public const string ImportFailed = "فایل خوانده نشد: ";
        public const string ExportDone = "فایل با موفقیت ذخیره شد";
        public const string ExportFailed = "فایل ذخیره نشد: ";
        /// <summary>
        /// A const, so the + in each delete question below is joined at compile time. The leading
        /// two newlines put it in its own paragraph after each question.
        /// </summary>
        private const string DeleteTail =
            "\n\nبا «ذخیره» در این پنجره و ذخیره مدل در ایتبس، این اطلاعات از مدل پاک می\u200Cشود.";

        /// <summary>
        /// The four delete questions differ in scope: all project data, only the values used by
        /// tordatro, only the values of the user rows, or the user rows as a whole.
        /// </summary>
        public const string DeleteAllQuestion =
            "کل اطلاعات پروژه حذف شود؟ همه مقادیر، موارد دلخواه، تصویر جلد و فهرست گزارش\u200Cهای دفترچه پاک می\u200Cشوند." + DeleteTail;
        public const string DeletePluginQuestion =
            "مقادیر اطلاعات مورد استفاده tordatro حذف شود؟ موارد دلخواه دفترچه می\u200Cماند." + DeleteTail;
        public const string DeleteUserValuesQuestion =
            "مقادیر موارد دلخواه دفترچه حذف شود؟ عنوان\u200Cها می\u200Cمانند." + DeleteTail;
        public const string DeleteUserRowsQuestion =
            "موارد دلخواه دفترچه (عنوان و مقدار) حذف شود؟" + DeleteTail;

        public const string ImageTooLarge = "حجم فایل بیشتر از 1 مگابایت است";
        public const string ImageFailed = "تصویر خوانده نشد: ";

        public const string NothingToPrint = "هیچ موردی برای چاپ در دفترچه علامت نخورده است.";
        public const string BookletTitle = "دفترچه محاسبات";

        // the level pickers' checks
        public const string BaseNotBelow = "تراز پایه باید پایین\u200Cتر از ترازهای انتخاب\u200Cشده دیگر باشد.";
        public const string EqTopBelow =
            "بالاترین تراز توزیع نیروی زلزله نباید پایین\u200Cتر از ترازهای دیگر باشد.";

        public const string StrTypeHasConcrete =
            "مدل عضوهایی با طراحی بتنی دارد؛ نوع اسکلت سازه را دوباره بررسی کنید.";
        public const string StrTypeHasSteel =
            "مدل عضوهایی با طراحی فولادی دارد؛ نوع اسکلت سازه را دوباره بررسی کنید.";

        /// <summary>The menu entry of the new window.</summary>
        public const string BetaMenuText = "اطلاعات پروژه جدید (بتا)";
        /// <summary>
        /// The classic window named here is still opened from the original menu entry.
        /// </summary>
        public const string BetaMenuTip =
            "پنجره جدید اطلاعات پروژه (بتا)؛ پنجره کلاسیک همچنان از «اطلاعات پروژه» باز می\u200Cشود.";

        /// <summary>The option choosing the classic or the new window.</summary>
        public const string OptionsGroup = "پنجره اطلاعات پروژه";
        public const string OptionClassic = "کلاسیک";
        public const string OptionModern = "جدید (بتا)";

        /// <summary>
        /// The only member that is not a constant. It puts the path on its own line after the fixed
        /// text, so the message changes with each call.
        /// </summary>
        public static string FarsiPath(string path) =>
            "نام پوشه\u200Cهای مسیر مدل نباید فارسی باشد؛ مدل را در پوشه\u200Cای با نام لاتین ذخیره کنید.\n" + path;
    }
}
