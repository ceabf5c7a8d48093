// Fills the storage that stands in for Azure Blob Storage (Azurite) with the sample firmware:
// each folder under stubs/firmware/ becomes a container of that name holding its files. sa2fws is
// readable without credentials, since the app GETs its firmware list with none.
// Uses the storage named by AZURE_STORAGE_CONNECTION_STRING.
const { BlobServiceClient } = require("@azure/storage-blob");
const fs = require("fs");
const path = require("path");

async function seed() {
  const service = BlobServiceClient.fromConnectionString(process.env.AZURE_STORAGE_CONNECTION_STRING);
  const root = path.join(__dirname, "firmware");
  for (const name of fs.readdirSync(root)) {
    const container = service.getContainerClient(name);
    await container.createIfNotExists(name === "sa2fws" ? { access: "blob" } : {});
    for (const file of fs.readdirSync(path.join(root, name))) {
      await container.getBlockBlobClient(file).uploadFile(path.join(root, name, file));
    }
  }
}

seed().catch((error) => {
  console.error(error.message);
  process.exit(1);
});
