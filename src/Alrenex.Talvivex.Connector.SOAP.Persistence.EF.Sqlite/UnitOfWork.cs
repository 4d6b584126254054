/*
 * Gives callers one SQLite-backed ApplicationDbContext shared by three lazily created
 * repositories, so changes made through any of them are committed together by SaveChanges or
 * SaveChangesAsync. It also exports the database file as bytes with stored credentials cleared,
 * and replaces the file from such bytes before calling SeedData. Disposing releases the context.
 */
using Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite.DAL.DbContextFactory;
using Microsoft.Data.Sqlite;
using System.IO;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces;
using Alrenex.Talvivex.Connector.SOAP.Persistence.Interfaces.Repositories;

namespace Alrenex.Talvivex.Connector.SOAP.Persistence.EF.Sqlite;

public class UnitOfWork : IUnitOfWork
{
    /// <summary>
    /// Shared by every repository this instance creates, and disposed in Dispose(bool).
    /// </summary>
    private ApplicationDbContext _dbContext;
    private bool _disposed;
    private IWebServiceRepository? _webServiceRepository;
    private IWsdlPartRepository? _wsdlPartRepository;
    private IMethodRepository _methodRepository;

    public UnitOfWork()
    {
        _dbContext = new ApplicationDbContext();
    }

    public IWebServiceRepository WebServiceRepository
    {
        get
        {
            // Created on first access and then reused, so repeated reads return the same
            // repository bound to _dbContext.
            if (_webServiceRepository is null) 
                _webServiceRepository = new WebServiceRepository(_dbContext);
            return _webServiceRepository;
        }
    }

    public IWsdlPartRepository WsdlPartRepository
    {
        get
        {
            if (_wsdlPartRepository is null) 
                _wsdlPartRepository = new WsdlPartRepository(_dbContext);
            return _wsdlPartRepository;
        }
    }

    public IMethodRepository MethodRepository
    {
        get
        {
            if (_methodRepository is null) 
                _methodRepository = new MethodRepository(_dbContext);
            return _methodRepository;
        }
    }

    public void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            // The context is released only on the Dispose() path, and _disposed makes later calls
            // do nothing.
            if (disposing)
                _dbContext.Dispose();
        }

        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void SaveChanges()
    {
        _dbContext.SaveChanges();
    }
    
    public Task<int> SaveChangesAsync()
    {
        return _dbContext.SaveChangesAsync();
    }
    
    public byte[] CreateBackup()
    {
        var tempFile = Path.GetTempFileName();
        try
        {
            using (var source = new SqliteConnection($"Data Source={ApplicationDbContext.DataPath}"))
            using (var destination = new SqliteConnection($"Data Source={tempFile}"))
            {
                source.Open();
                destination.Open();
                // SQLite's online backup copies the live database into the temp file, leaving the
                // source untouched.
                source.BackupDatabase(destination);

                using (var command = destination.CreateCommand())
                {
                    // Credentials are cleared only in the copy, so the returned bytes hold no user
                    // names or passwords.
                    command.CommandText = "update WebServices set UserName=null, Password=null";
                    command.ExecuteNonQuery();
                }
            }

            // Pooled connections can keep the temp file open, so the pools are cleared before it
            // is read and deleted.
            SqliteConnection.ClearAllPools();
            return File.ReadAllBytes(tempFile);
        }
        finally
        {
            File.Delete(tempFile);
        }
    }

    public void RestoreBackup(byte[]? backup)
    {
        var path = ApplicationDbContext.DataPath;
        var archive = path + ".bak";
            
        // The current file is kept as "<path>.bak", overwriting any earlier copy, before the
        // database is deleted.
        File.Copy(path, archive, true);

        _dbContext.Database.EnsureDeleted();
        // With a null backup, no file is written and SeedData runs against the deleted database.
        if (backup != null)
        {
            File.WriteAllBytes(path, backup);
        }
        _dbContext.SeedData();
    }
}
