#!/bin/sh -e
service postgresql start
su postgres -c 'createuser -s root' || :
dropdb --if-exists untested
dotnet run src/Program.cs | grep Elapsed
test "$(psql -tAc 'SELECT length("Name") BETWEEN 14 AND 18, count(*) FROM "Supplies" GROUP BY 1' untested)" = 't|1000'
