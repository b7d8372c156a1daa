using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using JaldaTo;
using TaldaNo;
using System;
using System.Linq.Expressions;
using System.Text.Json;

namespace NordaNor.Internal
{
    public class DBContextScope
    {
        public IServiceProvider ServiceProviderEntity { get; set; }

        public Guid Guid = Guid.NewGuid();
    }
}
