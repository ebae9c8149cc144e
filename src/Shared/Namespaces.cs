// Names that other files use for types declared once under their fullest name.
global using QueryOptions = ConfigSection;
global using QueryField = QueryParameter;
global using RecordStore = Shared.LookupKey;
global using ValueFormatter = Shared.NumberFormatter;

// Imported by ReportBuilder.ClientReports.cs; nothing is taken from them.
namespace Shared.Data { }

namespace Shared.Other { }
